/*
 * At start, switches a UI Text to bold italic when its text contains any character with a code
 * above 255.
 */
using UnityEngine;
using UnityEngine.UI;

public class nameboldtext : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		string text = GetComponent<Text>().text;


		if (ContainsUnicodeCharacter(text))
        {
            GetComponent<Text>().fontStyle = FontStyle.BoldAndItalic;
        }

	}



	/// <summary>
	/// Stops at the first such character, and empty input returns false.
	/// </summary>
	bool ContainsUnicodeCharacter(string input)
	{
		bool CharacterBig = false;
			foreach (char c in input)
			{
				if ((int)c > 255)
				{
					CharacterBig = true;
					break;
				}
				else
				{
					CharacterBig = false;
				}
			}

		return CharacterBig;

	}


}
