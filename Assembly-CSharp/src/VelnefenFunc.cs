using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
using GaldeNia;

public class VelnefenFunc : MonoBehaviour {

	private valnotixDllScores ojyadllscores;
	
	void Start () {
		ojyadllscores = gameObject.AddComponent<valnotixDllScores> ();
	}

	public string getItem(string splittext, string stringTo, int indexTo) {
		return ojyadllscores.getItem(splittext, stringTo, indexTo);
	}
	
	// glo/ get the length of a split string /glo/
	public int lengthSplit(string splittext, string stringTo) {
		return ojyadllscores.lengthSplit(splittext, stringTo);
	}
	
	// trows/ create a table behaviour /trows/
	// insert item (object type) in list table
	public void insertTable(List<System.Object> listTo, int noCols, int row, int col, System.Object itemTo) {
		ojyadllscores.insertTable(listTo, noCols, row, col, itemTo);
	}
	
	// trows/ get an item in a table /trows/
	public System.Object getTable(List<System.Object> listTo, int noCols, int row, int col) {
		return ojyadllscores.getTable(listTo, noCols, row, col);
	}
	
	// trows/ replace and item in a table /trows/
	public void replaceTable(List<System.Object> listTo, int noCols, int row, int col, System.Object itemTo) {
		ojyadllscores.replaceTable(listTo, noCols, row, col, itemTo);
	}
	
	// glo/ get count of items in a table behaviour list /glo/
	public int noItemsTable(List<System.Object> listTo, int noCols) {
		return ojyadllscores.noItemsTable(listTo, noCols);
	}
	
	// glo/ remove an item in a table behaviour list /glo/
	public void removeTable(List<System.Object> listTo, int noCols, int row) {
		ojyadllscores.removeTable(listTo, noCols, row);
	}
	
	// glo/ parse a JSON formatted text to string using and iterattor /glo/
	public string jsonParseTo(string JsonTo, string FrontBack, string SplitItem, int POS, string Item1, int POS1, string ExtractItem, int POS2) {
		return ojyadllscores.jsonParseTo(JsonTo, FrontBack, SplitItem, POS, Item1, POS1, ExtractItem, POS2);
	}

	public string subStringValnotix(string value, int start, int end ){
		return ojyadllscores.subStringValnotix(value, start, end);
	}

	public string unicodeDec(string value ){
		return ojyadllscores.unicodeDec(value);
	}

	public string dictToString(Dictionary<string, string> d){
		return ojyadllscores.dictToString(d);
	}

	public string dictToOGobj(Dictionary<string, string> d){
		return ojyadllscores.dictToOGobj(d);
	}
}
