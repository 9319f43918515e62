// Stand-in for the Facebook Graph API server: its data file (the app and the test users) and its
// state file (everything the code creates), so that several runs share one Facebook.
using System.Collections.Generic;

namespace FacebookGraph
{
	public class GraphApp
	{
		public string Id, Secret, Name, Namespace;
	}

	public class GraphUser
	{
		public string Id, Name, Email, Token;
		public List<string> Friends = new List<string>();
	}

	public class GraphData
	{
		public GraphApp App = new GraphApp();
		public List<GraphUser> Users = new List<GraphUser>();
	}

	// An Open Graph object; Fields holds its og: fields without the prefix (type, title, description, ...).
	public class OgObject
	{
		public string Id, Creator;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();
	}

	// A legacy Open Graph action; Data maps a posted parameter to the object made from it.
	public class OgAction
	{
		public string Id, Type, From;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();
		public Dictionary<string, string> Data = new Dictionary<string, string>();
	}

	// One app request to one recipient; Id is "REQUEST_RECIPIENT".
	public class AppRequest
	{
		public string Id, Request, From, To, Message, Data, Title, ActionType, ObjectId, CreatedTime;
	}

	// A feed post or a games.celebrate story.
	public class Post
	{
		public string Id, Kind, From, Target;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();
	}

	public class Photo
	{
		public string Id, From;
	}

	public class GraphState
	{
		public long NextId = 300000000000001;
		public List<OgObject> Objects = new List<OgObject>();
		public List<OgAction> Actions = new List<OgAction>();
		public List<AppRequest> Requests = new List<AppRequest>();
		public List<Post> Posts = new List<Post>();
		public List<Photo> Photos = new List<Photo>();

		public string NewId()
		{
			return (NextId++).ToString();
		}
	}
}
