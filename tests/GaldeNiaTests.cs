/*
 * Unit tests for the text and list helpers of GaldeNia.valnotixDllScores, each called on a
 * component that Lib adds to a fresh GameObject. The table helpers treat a flat list as rows of a
 * given column count. The Json constant holds two records whose descriptions are colon-separated
 * score lines, and the jsonParseTo cases run against it.
 */
using System.Collections.Generic;
using Xunit;

public class GaldeNiaTests
{
	const string Json = "{\"data\":[{\"id\":\"301\",\"title\":\"userscores\",\"description\":\"restaurant1:a@x.com:100000000000001:Anna Berg:level3:120:0:5:\"},{\"id\":\"302\",\"title\":\"userscores\",\"description\":\"restaurant1:b@x.com:100000000000002:Bart:level1:90:0:6:\"}]}";
	/// <summary>
	/// Appears once per record in Json, just before each description.
	/// </summary>
	const string Marker = "\"description\":\"restaurant1:";

	static GaldeNia.valnotixDllScores Lib()
	{
		return new UnityEngine.GameObject("lib").AddComponent<GaldeNia.valnotixDllScores>();
	}

	static List<object> Items(int count)
	{
		var list = new List<object>();
		for (int i = 1; i <= count; i++) list.Add(i);
		return list;
	}

	[Fact]
	public void GetItemGivesPieceOrNullPastEnd()
	{
		var lib = Lib();
		Assert.Equal("b", lib.getItem("a:b:c", ":", 1));
		// Index 3 is past the three pieces, which gives the text NULL rather than null.
		Assert.Equal("NULL", lib.getItem("a:b:c", ":", 3));
	}

	[Fact]
	public void TableCellsIndexRowsFromZeroAndColumnsFromOne()
	{
		var lib = Lib();
		var list = Items(9);
		// Three columns, row 2, column 1 give index 2 * 3 + 1 - 1 = 6, which holds 7; insertTable
		// at row 1, column 2 puts "i" at index 4 and shifts 5 to index 5.
		Assert.Equal(7, lib.getTable(list, 3, 2, 1));
		lib.replaceTable(list, 3, 2, 1, "r");
		Assert.Equal("r", list[6]);
		lib.insertTable(list, 3, 1, 2, "i");
		Assert.Equal("i", list[4]);
		Assert.Equal(5, list[5]);
	}

	[Fact]
	public void TableRowsCountWholeRowsAndRemoveWholeRow()
	{
		var lib = Lib();
		// Seven items at three columns make two whole rows; removing row 1 drops items 4 to 6.
		Assert.Equal(2, lib.noItemsTable(Items(7), 3));
		var list = Items(9);
		lib.removeTable(list, 3, 1);
		Assert.Equal(new List<object> { 1, 2, 3, 7, 8, 9 }, list);
	}

	[Theory]
	[InlineData("forward", "\"title\":", 2, "", 0, "", 3, "restaurant1:b@x.com:100000000000002:Bart:level1:90:0:6:")]
	[InlineData("back", Marker, 2, "", 0, "", 3, "302")]
	[InlineData("backfind", Marker, 2, "", 0, "\"id\"", 1, "302")]
	[InlineData("", Marker, 1, "\"title\"", 0, "\"id\"", 1, "302")]
	[InlineData("", "nomarker", 1, "\"title\"", 0, "\"id\"", 2, "302")]
	public void JsonParseToBranches(string frontBack, string splitItem, int pos, string item1, int pos1, string extractItem, int pos2, string expected)
	{
		Assert.Equal(expected, Lib().jsonParseTo(Json, frontBack, splitItem, pos, item1, pos1, extractItem, pos2));
	}

	[Fact]
	public void DictionariesSerialize()
	{
		var lib = Lib();
		var d = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
		var empty = new Dictionary<string, string>();
		Assert.Equal("a=1&b=2", lib.dictToString(d));
		Assert.Equal("", lib.dictToString(empty));
		Assert.Equal("{\"a\":\"1\",\"b\":\"2\"}", lib.dictToOGobj(d));
		Assert.Equal("{}", lib.dictToOGobj(empty));
	}

	[Theory]
	[InlineData("abcdef", 0, "abc")]
	[InlineData("ab", 0, "ab")]
	[InlineData("abcdef", 1, "bc")]
	[InlineData("ab", 1, "b")]
	public void SubStringCutsToAtMostEnd(string value, int start, string expected)
	{
		// The third argument acts as an end index cut to the string's length, not as a length:
		// start 1 in abcdef gives bc, and in ab gives b.
		Assert.Equal(expected, Lib().subStringValnotix(value, start, 3));
	}

	[Fact]
	public void UnicodeDecUnescapesGraphText()
	{
		Assert.Equal("\u017Deljko/", Lib().unicodeDec("\\u017Deljko\\/"));
	}
}
