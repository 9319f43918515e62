/*
 * Saves player state to binary files under Application.persistentDataPath and restores it, with
 * each Save method paired with a Load method that builds the same path. The state includes user
 * info, score lists, a post flag, friend pictures, permission flags, the bonus inventory and an
 * object-creation flag. Values move from the ogscores, fbset, localsScpt and fbimagesget
 * components into small [Serializable] PlayerData wrappers and back. Most paths embed
 * ogscores.fbuserid as it stands at call time, and LoadFBUserinfo sets that id from a file whose
 * path does not use it. Sprites travel as base64 PNG strings through dataFromSprite and
 * spriteFromData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Runtime.Serialization.Formatters.Binary;

public class VelnefenFile : MonoBehaviour
{
	/// <summary>
	/// Supplies the table helpers (noItemsTable, getTable) that read and index the two-column
	/// name/picture list kept in fbimagesget.velnefenList2.
	/// </summary>
	public VelnefenFunc andyfunc;

	public OGScores ogscores;
	public fbImagesGet fbimagesget;
	public LocalScores localsScpt;
	public FacebookSettingsEditor fbset;

	public string dataname;

	public bool offlinesimul;

		// Use this for initialization
	void Start ()
	{
		// Start sets offlinesimul to true whatever value the Inspector held.
		offlinesimul = true;
	}

	// glo/ Save the fb user info in local stroage /glo/
	public void SaveFBUserInfo() {

		// The path carries no user id, so it can be read before fbuserid is known; File.Create
		// truncates it, so each save replaces the previous user's record.
		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/fbuserinfo.dat";
		PlayerData3 data = new PlayerData3();
		data.fbuserid = ogscores.fbuserid;
		data.fbusername = ogscores.fbusername;
		data.fbusermail = ogscores.fbusermail;
		// DateTime.Now is local time; LoadFBUserinfo copies it into fbset.lastLoginTime rather
		// than back into ogscores.
		data.lastLoginTime = DateTime.Now;
		// Needs a non-null fbset.fbuserImage, because ConvertSpriteToTexture reads its rect and
		// texture.
		data.fbuserImgStr = dataFromSprite(fbset.fbuserImage);
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	// glo/ Save post bool in local stroage /glo/
	public void SavePostBool() {

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		// Example: with fbuserid "123" and OGscoresID "7", multileaderboard gives
		// "/postbool-123-7.dat", otherwise "/postbool-123.dat". LoadPostBool must see the same
		// flag and ids or it looks in a different file.
		if (fbset.multileaderboard) {
			destination = "/postbool-" + ogscores.fbuserid + "-" + fbset.OGscoresID + ".dat";
		} else {
			destination = "/postbool-" + ogscores.fbuserid + ".dat";
		}
		PlayerData4 data = new PlayerData4();
		data.scoresToPost = ogscores.scoresToPost;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	// glo/ Save all the fb users scores in local stroage /glo/
	public void SaveAllScores() {

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		if (fbset.multileaderboard) {
			destination = "/allscores-" + ogscores.fbuserid + "-" + fbset.OGscoresID + ".dat";
		} else {
			destination = "/allscores-" + ogscores.fbuserid + ".dat";
		}
		PlayerData data = new PlayerData();
		// BinaryFormatter serializes the whole list, so every element of listfriendsSc must be of
		// a [Serializable] type, or Serialize throws SerializationException.
		data.listfriendsSc = ogscores.listfriendsSc;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	// glo/ Save all the local friends scores in local stroage /glo/
	public void SaveLocalMeScores() {

		BinaryFormatter bf = new BinaryFormatter();
		string destination = string.Empty;
		if (fbset.multileaderboard) {
			destination = "/localMeScores-" + ogscores.fbuserid + "-" + fbset.OGscoresID + ".dat";
		} else {
			destination = "/localMeScores-" + ogscores.fbuserid + ".dat";
		}
		PlayerData1 data = new PlayerData1();
		data.localScoresList = localsScpt.localScoresList;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	// glo/ Save fb friends profile pictures in local stroage /glo/
	public void SaveFBImages() {

		int i;
		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		List<System.Object> velnefenList = new List<System.Object>();
		// The source list is read as a two-column table, rows from 0, column 1 the name and column
		// 2 the sprite. The result is flattened to name, base64, name, base64, so two rows become
		// four entries.
		for (i = 0; i < andyfunc.noItemsTable (fbimagesget.velnefenList2,2); i++){
			// The as cast yields null for a non-Sprite cell, and dataFromSprite cannot convert
			// null.
			Sprite myImage = andyfunc.getTable (fbimagesget.velnefenList2, 2, i, 2) as Sprite;
			string saveImageName = andyfunc.getTable (fbimagesget.velnefenList2, 2, i, 1) as string;
			velnefenList.Add(saveImageName);
			velnefenList.Add(dataFromSprite(myImage));
		}
		// Image, permission and bonus files are keyed by fbuserid alone, so they are shared across
		// leaderboards, unlike the score files.
		destination = "/fbimages-" + ogscores.fbuserid + ".dat";
		PlayerData2 data = new PlayerData2();
		data.velnefenList2 = velnefenList;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}
	/// <summary>
	/// Copies just the sprite's textureRect region into a new texture sized to sprite.rect. For
	/// example, a 64x64 sprite at x 128 in a 512x512 atlas copies those 4096 pixels. GetPixels
	/// requires the source texture to be readable.
	/// </summary>
	Texture2D ConvertSpriteToTexture(Sprite sprite)
	{
		Texture2D texture2D = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);

		Color[] pixels = sprite.texture.GetPixels((int)sprite.textureRect.x,
			(int)sprite.textureRect.y,
			(int)sprite.textureRect.width,
			(int)sprite.textureRect.height);

		texture2D.SetPixels(pixels);
		texture2D.Apply();

		return texture2D;
	}

	// glo/ Save users scores permission in local stroage /glo/
	public void SaveAllScoresBool() {

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/allscoresbool-" + ogscores.fbuserid + ".dat";
		PlayerData5 data = new PlayerData5();
		data.allGameUsers = fbset.allGameUsers;
		data.fbFriendsOnly = fbset.fbFriendsOnly;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	// glo/ Save users shared perms in local stroage /glo/
	public void SaveGrantedPermBool() {

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/grantedperm-" + ogscores.fbuserid + ".dat";
		PlayerData6 data = new PlayerData6();
		data.grantedPerm = fbset.grantedPerm;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	/// <summary>
	/// Stores bonus type numbers as strings; selectbonus converts each one with Convert.ToInt32 to
	/// count buttons.
	/// </summary>
	public void SaveBonusInventory() {

		BinaryFormatter bf = new BinaryFormatter();
		string destination = string.Empty;
		destination = "/bonusinventory-" + ogscores.fbuserid + ".dat";
		PlayerData7 data = new PlayerData7();
		data.getbonusinventory = fbset.getbonusinventory;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	public void SaveCreateFbObject() {
		
		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		// Like fbuserinfo.dat, this file is shared by every user.
		destination = "/createfbobject.dat";
		PlayerData8 data = new PlayerData8();
		data.createOGObject = fbset.createOGObject;
		FileStream file = File.Create (Application.persistentDataPath + destination);
		bf.Serialize (file, data);
		file.Close ();
	}

	// glo/ Loads the fb user info in persistent storage /glo/
	public void LoadFBUserinfo(){

		// When the file is missing, the id, name, mail, login time and image all keep their
		// current values.
		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/fbuserinfo.dat";
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			// The cast throws InvalidCastException if the file holds another wrapper type.
			PlayerData3 data = (PlayerData3) bf.Deserialize(file);
			file.Close();
			ogscores.fbuserid = data.fbuserid;
			ogscores.fbusername = data.fbusername;
			ogscores.fbusermail = data.fbusermail;
			fbset.lastLoginTime = data.lastLoginTime;
			// A null stored image string gives a null sprite rather than an exception.
			fbset.fbuserImage = spriteFromData(data.fbuserImgStr);
		}
	}

	// glo/ Loads the post bool in persistent storage /glo/
	public void LoadPostBool(){

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		if (fbset.multileaderboard) {
			destination = "/postbool-" + ogscores.fbuserid + "-" + fbset.OGscoresID + ".dat";
		} else {
			destination = "/postbool-" + ogscores.fbuserid + ".dat";
		}
		// A missing file leaves scoresToPost unchanged.
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData4 data = (PlayerData4) bf.Deserialize(file);
			file.Close();
			ogscores.scoresToPost = data.scoresToPost;
		}
	}

	// glo/ Loads all the fb users scores in persistent storage /glo/
	public void LoadAllScores(){
		
		// Resetting before the existence check means a missing file yields an empty list, not the
		// previous user's scores.
		ogscores.listfriendsSc = new List<System.Object>();
		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		if (fbset.multileaderboard) {
			destination = "/allscores-" + ogscores.fbuserid + "-" + fbset.OGscoresID + ".dat";
		} else {
			destination = "/allscores-" + ogscores.fbuserid + ".dat";
		}
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData data = (PlayerData) bf.Deserialize(file);
			file.Close();
			ogscores.listfriendsSc = data.listfriendsSc;
		}
	}

	// glo/ Loads the local friends scores in persistent storage /glo/
	public void LoadLocalMeScores(){

		// Same reset as LoadAllScores: a missing file leaves an empty list.
		localsScpt.localScoresList = new List<System.Object>();
		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		if (fbset.multileaderboard) {
			destination = "/localMeScores-" + ogscores.fbuserid + "-" + fbset.OGscoresID + ".dat";
		} else {
			destination = "/localMeScores-" + ogscores.fbuserid + ".dat";
		}
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData1 data = (PlayerData1) bf.Deserialize(file);
			file.Close();
			localsScpt.localScoresList = data.localScoresList;
		}
	}

	// glo/ Loads the fb friends profile pictures in persistent storage /glo/
	public void LoadFBImages(){

		// Clear empties the existing list object in place, so any holder of that reference sees
		// the change; the list must not be null.
		fbimagesget.velnefenList2.Clear ();
		string destination = string.Empty;
		
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/fbimages-" + ogscores.fbuserid + ".dat";
		if(File.Exists(Application.persistentDataPath+ destination))
		{
		List<System.Object> velnefenList = new List<System.Object>();
		FileStream file = File.Open(Application.persistentDataPath+ destination, FileMode.Open);
		PlayerData2 data = (PlayerData2) bf.Deserialize(file);
		file.Close();
		velnefenList = data.velnefenList2;
			// Rebuilds the table that SaveFBImages flattened. Six stored entries give three rows,
			// each re-added as name then sprite, and an odd trailing entry is ignored.
			for (int i = 0; i < (velnefenList.Count)/2; i++) {
				fbimagesget.velnefenList2.Add(andyfunc.getTable (velnefenList, 2, i, 1) as String);
				fbimagesget.velnefenList2.Add (spriteFromData(andyfunc.getTable (velnefenList, 2, i, 2) as String));
			}
		}
	}

	// glo/ Loads the users scores permission in persistent storage /glo/
	public void LoadAllScoresBool(){

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/allscoresbool-" + ogscores.fbuserid + ".dat";
		// A missing file keeps both flags as they are.
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData5 data = (PlayerData5) bf.Deserialize(file);
			file.Close();
			fbset.allGameUsers = data.allGameUsers;
			fbset.fbFriendsOnly = data.fbFriendsOnly;
		}
	}

	// glo/ Loads the fb user shared perms in persistent storage /glo/
	public void LoadGrantedPermBool(){

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/grantedperm-" + ogscores.fbuserid + ".dat";
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData6 data = (PlayerData6) bf.Deserialize(file);
			file.Close();
			fbset.grantedPerm = data.grantedPerm;
		} else {
			// Unlike the other loaders, a missing file resets grantedPerm to false instead of
			// keeping the old value.
			fbset.grantedPerm = false;
		}
	}

	public void LoadBonusInventory(){

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/bonusinventory-" + ogscores.fbuserid + ".dat";
		// A missing file leaves getbonusinventory as it is.
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData7 data = (PlayerData7) bf.Deserialize(file);
			file.Close();
			fbset.getbonusinventory = data.getbonusinventory;
		}
	}

	public void LoadCreateFbObject(){

		string destination = string.Empty;
		BinaryFormatter bf = new BinaryFormatter();
		destination = "/createfbobject.dat";
		if(File.Exists(Application.persistentDataPath + destination))
		{
			FileStream file = File.Open(Application.persistentDataPath + destination, FileMode.Open);
			PlayerData8 data = (PlayerData8) bf.Deserialize(file);
			file.Close();
			fbset.createOGObject = data.createOGObject;
		}
	}
	/// <summary>
	/// Encodes the sprite to PNG, then destroys the temporary texture; the PNG bytes are already
	/// copied, so the deferred Destroy does not affect the result.
	/// </summary>
	private string dataFromSprite(Sprite theSprite)
	{
		Texture2D texture = ConvertSpriteToTexture(theSprite);
		byte[] pngData = ImageConversion.EncodeToPNG(texture);
		Destroy(texture);
		return Convert.ToBase64String(pngData);
	}
	private Sprite spriteFromData(string theData)
	{
		if (theData != null)
		{
			// The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's own
			// dimensions.
			Texture2D newTexture = new Texture2D(2, 2, TextureFormat.RGBA32,false);
			// Convert.FromBase64String throws FormatException on a string that is not valid
			// base64.
			byte[] textureBytes = Convert.FromBase64String(theData);
			newTexture.LoadImage(textureBytes);
			// The sprite covers the whole texture with its pivot at the bottom-left corner (0,0).
			return Sprite.Create(newTexture, new Rect(0, 0, newTexture.width, newTexture.height), new Vector2(0, 0));
			
		}
		
		return null;
	}
}

// glo/ declare classes to save variables in local storage /glo/
[Serializable]
class PlayerData
{
	/// <summary>
	/// BinaryFormatter records each wrapper's type and field names, so renaming a wrapper or its
	/// fields can stop older files from deserializing.
	/// </summary>
	public List<System.Object> listfriendsSc;
}

[Serializable]
class PlayerData1
{
	public List<System.Object> localScoresList;
}

[Serializable]
class PlayerData2
{
	public List<System.Object> velnefenList2;
}

[Serializable]
class PlayerData3
{
	public string fbuserid;
	public string fbusername;
	public string fbusermail;
	public DateTime lastLoginTime;
	public string fbuserImgStr;
}

[Serializable]
class PlayerData4
{
	public bool scoresToPost;
}

[Serializable]
class PlayerData5
{
	public bool allGameUsers;
	public bool fbFriendsOnly;
}

[Serializable]
class PlayerData6
{
	public bool grantedPerm;
}

[Serializable]
class PlayerData7
{
	/// <summary>
	/// Bonus type numbers are kept as strings, one entry per owned item, so duplicates count as
	/// several items.
	/// </summary>
	public List<string> getbonusinventory;
}

[Serializable]
class PlayerData8
{
	public bool createOGObject;
}
