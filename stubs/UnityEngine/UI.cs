// Stand-in for the Unity engine: the UI components and pointer events that the scripts use.
// Nothing is drawn; the components hold what the screen would show.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Text : Graphic
	{
		public string text = "";
		public Font font;
		public int fontSize = 14;
		public FontStyle fontStyle;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Button : Behaviour
	{
		public bool interactable = true;
		public Events.UnityEvent onClick = new Events.UnityEvent();
		internal override Component CloneComponent()
		{
			var b = (Button)base.CloneComponent();
			b.onClick = new Events.UnityEvent();
			return b;
		}
	}

	public class Slider : Behaviour
	{
		/// <summary>
		/// A plain field here, so value is not clamped to maxValue as Unity's Slider clamps it.
		/// </summary>
		public float value;
		public float maxValue = 1;
	}

	public class ScrollRect : Behaviour
	{
		public bool horizontal = true, vertical = true;
		public Vector2 normalizedPosition;
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position;
		public Vector2 pressPosition;
	}

	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }

	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}
