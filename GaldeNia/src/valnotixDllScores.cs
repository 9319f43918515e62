/*
 * Runs Facebook Graph API requests as coroutines that retry and time out, and provides helpers for
 * splitting strings, for tables stored in flat lists and for pulling values out of JSON text.
 * scoreFBupdate and callsFBMe each send an FB.API request, start a TimeoutUnblock coroutine stored
 * in the shared coroutine field, and then wait until either the Graph callback or the timeout lets
 * them loop again or report through their callback. Both methods add to loopsEnum, and nothing in
 * this class resets it. The table helpers treat a List<object> as rows of noCols items, laid out
 * row by row. jsonParseTo combines getItem and lengthSplit to cut out text that sits between quote
 * marks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Facebook.Unity;

namespace GaldeNia
{
	public class valnotixDllScores:MonoBehaviour
	{
		/// <summary>
		/// Holds the timeout that was started last, and each Graph callback stops whatever this
		/// field holds when it runs.
		/// </summary>
		private IEnumerator coroutine;
		public int loopsEnum=0;
		public string dikomoy;
	
		void start(){
			dikomoy="dikosoymymetod";
		}


		#region unityscoresfacebook

		public IEnumerator scoreFBupdate(string updateScoresFb,Dictionary<string,string> dictionAction, System.Action<string> callback){
			// The lambdas below capture these locals, so the Graph callback and the timeout write
			// them and the loop reads them.
			var resulterror=(string)null;var resultCall=(string)null;bool loopFb=true;bool callarrived=false;
			while (loopFb){
				// These are reset on each pass so that the WaitUntil below blocks until this
				// attempt gets a response or times out.
				resulterror=null;resultCall=null;callarrived=false;
				FacebookDelegate<IGraphResult> varcallback0b=(result) => {
					resulterror = result.Error;
					resultCall = result.RawResult;
					loopsEnum++;
					// The attempt succeeds only on a raw result with an "id" or "success" and no
					// error. Otherwise the loop ends with a null result once loopsEnum reaches 4,
					// or posts again. loopsEnum is a field, so the count carries over between
					// calls and coroutines.
					if ((resultCall.Contains("\"id\"")||resultCall.Contains("success"))&&resulterror==null )loopFb=false;
					else  if (loopsEnum>=4){resultCall=null;loopFb=false;}
					callarrived=true;
					// Stopping the timer here keeps it from calling "cancel" later and ending a
					// loop that has already had its answer.
					StopCoroutine(coroutine);
				};
				FB.API(updateScoresFb, HttpMethod.POST, varcallback0b,dictionAction);
				float waitTime=10;
				// If no response arrives within 10 seconds, the loop ends and the callback
				// receives null.
				coroutine = TimeoutUnblock(updateScoresFb,waitTime,(myCallback) => { 
					Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
					if(myCallback=="cancel") { 
						loopFb=false;
						resultCall=null;
						callarrived=true;
					}

				});
				StartCoroutine(coroutine);
				yield return new WaitUntil(() => callarrived);
				// The one-second pause runs before each retry and also before the final callback.
				yield return new WaitForSeconds(1f);
				Debug.Log("LOOPS ENUM Scores update"+loopsEnum+" resultok:"+resultCall+" errorresult: "+resulterror);
			}
			yield return null;
			// The callback receives the raw JSON on success, or null after a timeout or when the
			// retry limit is reached.
			callback(resultCall);
		}
		//---------------------

		IEnumerator TimeoutUnblock(string graphPath,float waitTime, System.Action<string> callback){
			// If StopCoroutine runs before this wait ends, the "cancel" callback never happens.
			yield return new WaitForSeconds(waitTime);
			Debug.Log("TimeoutUnlock yield "+ waitTime+ " sec");
			callback("cancel");
		}
		#endregion

		#region unityateralbums
		public IEnumerator callsFBMe(string intOGactionType,string intOGscoresName, System.Action<string> callback){
			var resulterror=(string)null;var resultCall=(string)null;bool loopFb=true;
			var formData = new Dictionary<string, string>();
			// The request asks for email, id and name plus the extra field, and the call succeeds
			// only when the raw result contains intOGscoresName.
			formData["fields"]="email,id,name,"+intOGactionType;
			var graphPath="/me";
			while (loopFb){
				// "**" marks that no answer has arrived yet. The timeout also unblocks the wait
				// below, because it replaces resultCall.
				resulterror = "**";resultCall = "**";
				FacebookDelegate<IGraphResult> varcallback0b=(result) => {
					resulterror = result.Error;
					resultCall = result.RawResult;
					loopsEnum++;
					// There are three ways out: the field is found (raw result), there is an error
					// ("error : " plus the error), or after four counted responses a profile with
					// "name" is returned without the field (raw result). Any other response leads
					// to another request.
					if (resultCall.Contains(intOGscoresName)){
						Debug.Log("LOOPS ENUM User Online"+loopsEnum+" resultCall: "+resultCall+"resulterror: "+resulterror);
						loopFb=false;}
					else  if (resulterror!=null){
						Debug.Log("LOOPS ENUM User Offline"+loopsEnum+" resultCall: "+resultCall+"resulterror: "+resulterror);
						resultCall="error : "+resulterror
							;loopFb=false;}
					else if (loopsEnum>=4 && !resultCall.Contains(intOGscoresName) && resultCall.Contains("\"name\"")){
						Debug.Log("LOOPS ENUM User NO scores Found"+loopsEnum+" resultCall: "+resultCall+"resulterror: "+resulterror);
						loopFb=false;};
					StopCoroutine(coroutine);
				};
				FB.API(graphPath, HttpMethod.GET, varcallback0b,  formData);
				float waitTime=10;
				coroutine = TimeoutUnblock(graphPath,waitTime,(myCallback) => { 
					Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
					if(myCallback=="cancel") { 
						loopFb=false;
						resultCall="error : outoftime";
					}

				});
				StartCoroutine(coroutine);
				yield return new WaitUntil(() => resulterror != "**" || resultCall != "**" );
				yield return new WaitForSeconds(1f);
			}
			yield return null;
			callback(resultCall);
		}
		#endregion


		#region lists2Dimentions 
		/// <summary>
		/// Splits on the whole separator string and returns the piece at indexTo, or "NULL" if the
		/// index is past the end. Example: ("a,b,c", ",", 1) gives "b", and index 3 gives "NULL".
		/// </summary>
		public string getItem ( string splittext, string stringTo, int indexTo){
			string[] stringSeparators = new string[] {stringTo};
			string[] stringArray = splittext.Split(stringSeparators, StringSplitOptions.None);
			if (stringArray.Length-1 >= indexTo) {var stringfilled = stringArray[indexTo];return stringfilled;}
			else { var stringNull = "NULL";return stringNull;}
	}
		/// <summary>
		/// Returns the number of occurrences plus one. Example: a"b"c split on a quote mark gives
		/// 3.
		/// </summary>
		public int lengthSplit ( string splittext, string stringTo){
			string[] stringSeparators = new string[] {stringTo};
			string[] stringArray = splittext.Split(stringSeparators, StringSplitOptions.None);
			return stringArray.Length;
		}

		//----------------------
		public void insertTable(List<object> listTo, int noCols, int row, int col, object itemTo) {
			// The formula reduces to noCols*row + col - 1, so row counts from 0 and col counts
			// from 1. Example: noCols 3, row 1, col 2 gives 6 - 2 = 4.
			int getpos=(noCols)*(row+1)-(noCols-col+1);
			listTo.Insert(getpos,itemTo);

		}
		public object getTable(List<object> listTo, int noCols, int row, int col) {
			int getpos=(noCols)*(row+1)-(noCols-col+1);
			return listTo[getpos];

		}
		public void replaceTable(List<object> listTo, int noCols, int row, int col, object itemTo) {
			int getpos=(noCols)*(row+1)-(noCols-col+1);
			listTo[getpos]=itemTo;
		}
		public int noItemsTable(List<object> listTo, int noCols) {
			// Integer division drops a partly filled last row, and noCols of zero throws.
			int arrayCount=listTo.Count/noCols;
			return arrayCount;
		}
		public void removeTable(List<object> listTo, int noCols, int row) {
			// Each RemoveAt shifts later items down, so taking index noCols*row noCols times
			// removes the whole row.
			for (int i = 0; i < noCols; i++)listTo.RemoveAt((noCols)*(row+1)-noCols);
		}
		#endregion
		#region jsonFilesManage
		/// <summary>
		/// In "forward" mode, index POS2*2-1 of a piece split on quote marks is the POS2-th quoted
		/// string. Example: :"a","b" with POS2 2 gives "b". In "back" mode the count starts from
		/// the end of the text before the POS-th SplitItem, so POS2 1 gives the last quoted string.
		/// </summary>
		public string jsonParseTo(string JsonTo, string FrontBack,string SplitItem, int POS,string Item1,int POS1,string ExtractItem,int POS2) {
			if (FrontBack=="back"){
				int lengthYP=lengthSplit(getItem(JsonTo,SplitItem,(POS-1)),"\"");
				return getItem(getItem(JsonTo,SplitItem,POS-1),"\"",lengthYP-POS2*2);
			}else
			if (FrontBack=="forward"){
				return getItem(getItem(JsonTo,SplitItem,POS),"\"",POS2*2-1);
			}else
			if (FrontBack=="backfind2"){
				// "backfind2" widens a window at the end of the piece by 10 characters at a time
				// until the window holds POS2 matches of ExtractItem or covers the whole piece. It
				// then returns the text after the first match, up to the next quote mark.
				int lengthYoutubeSearch=getItem(JsonTo,SplitItem,(POS-1)).Length;
				int reverseBackwards=0;
				if(reverseBackwards >= lengthYoutubeSearch)reverseBackwards=lengthYoutubeSearch-0;
				int backFindvids=0;
				backFindvids=lengthSplit(getItem(JsonTo,SplitItem,(POS-1)).Substring(lengthYoutubeSearch-reverseBackwards,lengthYoutubeSearch-(lengthYoutubeSearch-reverseBackwards)),ExtractItem);
				while(backFindvids<POS2+1){
					reverseBackwards+=10;
					if(reverseBackwards>lengthYoutubeSearch)reverseBackwards=lengthYoutubeSearch;
					backFindvids=lengthSplit(getItem(JsonTo,SplitItem,(POS-1)).Substring(lengthYoutubeSearch-reverseBackwards,lengthYoutubeSearch-(lengthYoutubeSearch-reverseBackwards)),ExtractItem);
					if(reverseBackwards>=lengthYoutubeSearch){reverseBackwards=lengthYoutubeSearch;break;}
				}
				return getItem(getItem(getItem(JsonTo,SplitItem,(POS-1)).Substring(lengthYoutubeSearch-reverseBackwards,lengthYoutubeSearch-(lengthYoutubeSearch-reverseBackwards)),ExtractItem,1),"\"",1);	
			}else
			if (FrontBack=="backfind"){
				int lengthYoutubeSearchs=lengthSplit(getItem(JsonTo,SplitItem,(POS-1)),ExtractItem)-1;
				// N matches give N+1 pieces, so N - POS2 + 1 picks the POS2-th match counted from
				// the end. If SplitItem is absent, the result is "".
				int backPosfind=(lengthYoutubeSearchs-POS2)+1;
				string getLink="";
				if(JsonTo.Contains(SplitItem))
					getLink=getItem(getItem(getItem(JsonTo,SplitItem,POS-1),ExtractItem,backPosfind),"\"",1);
				return getLink;
			}else{
				if(lengthSplit(JsonTo,SplitItem)==1)return getItem(getItem(JsonTo,ExtractItem,POS2),"\"",1);else
				return getItem(getItem(getItem(getItem(JsonTo,SplitItem,POS),Item1,POS1),ExtractItem,POS2),"\"",1);}
		}

		//SUB STRINGS--------------------------------
		public string subStringValnotix(string value,int start,int end){
			// end is exclusive and is cut back to the string length. A start past the end throws.
			if(value.Length>end)value=value.Substring(start,end-start);else value=value.Substring(start,value.Length-start);
			return value;
		}
		//----------------------
		public string unicodeDec(string value) {
			//\u00c9 to letter
			string decodedString = System.Text.RegularExpressions.Regex.Unescape(value);
			return decodedString;
		}
		//returns item1=item2&
		public string dictToString(Dictionary<string,string> d)
		{
			var b = new System.Text.StringBuilder();
			foreach(var pair in d)
			{
				// Keys and values are added exactly as they are, with no URL encoding. An empty
				// dictionary gives "".
				b.Append(pair.Key).Append("=").Append(pair.Value).Append('&');
			}
			string temp=b.ToString();
			// TrimEnd also removes any '&' characters at the end of the last value.
			temp=temp.TrimEnd('&');
			return temp;
		}
		//dictToOGobj
		public string dictToOGobj(Dictionary<string,string> d)
		{
			var b = new System.Text.StringBuilder();
			foreach(var pair in d)
			{
				// Keys and values are wrapped in quote marks without escaping. An empty dictionary
				// gives "{}".
				b.Append("\"" +pair.Key +"\"").Append(":").Append("\"" +pair.Value +"\"").Append(',');
			}
			string temp=b.ToString();
			temp =("{"+temp.TrimEnd(',')+"}");
			return temp;
		}
#endregion

	}//class
}//namespace
