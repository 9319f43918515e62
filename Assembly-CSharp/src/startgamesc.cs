using UnityEngine;

/// <summary>
/// The game's start script: the plug-in tells it when a panel is open and when the enemies may move.
/// </summary>
public class startgamesc : MonoBehaviour {

	public bool openpanel;
	public bool enemynavmesh;
}
