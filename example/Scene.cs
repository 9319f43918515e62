// The host's part: builds the scene that the Unity editor would have saved (objects, components,
// fields, prefabs, blank placeholder art), then delivers the player's taps and reads the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class Scene
{
    /// <summary>
    /// The objects and components that Run and Screen reach directly.
    /// </summary>
    public GameObject root, canvas, primecontainer, listPanel, slidersPanel, boardsPanel, auxPanel;
    public FacebookSettingsEditor fbset;
    public OGScores ogscores;
    public LocalScores localscores;
    public DesignScores designscores;
    public PostChallenge postchallenge;
    public AskBonus askbonus;
    public appreqBonus appbonus;
    public GiveBonusRend givebonusrend;
    public Panel bonuspanel;
    public SendBonus sendbonus;
    public SlidersPanelsc sliders;
    public SliderSelectLeadb boards;
    public mergeImg mergeimg;
    public AdsManager ads;
    public Slider scoreSlider, levelSlider, bonusSlider, boardSlider;
    public slidscoresc scoreLabel;
    public slidelevelsc levelLabel;
    public slidbonussc bonusLabel;
    public Button postButton;
    /// <summary>
    /// Keys are lower-cased names, so "GetBonus" is found by the command "getbonus".
    /// </summary>
    readonly Dictionary<string, Button> menu = new Dictionary<string, Button>();

    // The scene's own settings, as its file holds them; NAME=VALUE arguments change FacebookSettingsEditor.
    public static Scene Build(IEnumerable<string> settings)
    {
        var s = new Scene();
        s.Make(settings);
        return s;
    }

    /// <summary>
    /// SetParent keeps local values (worldPositionStays false), so children are not moved to make
    /// up for their parent.
    /// </summary>
    static GameObject Make(string name, GameObject parent, string tag = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (tag != null) go.tag = tag;
        return go;
    }

    // As the engine loads a component: serialized strings are "" rather than null.
    static T Add<T>(GameObject go) where T : Component
    {
        // Runs after field initializers, so fields already holding a value keep it; only public
        // string fields left null become "". Private fields are not touched.
        var c = go.AddComponent<T>();
        foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (f.FieldType == typeof(string) && f.GetValue(c) == null) f.SetValue(c, "");
        return c;
    }

    static void Set(object target, string field, object value)
    {
        // Finds public or private fields declared on the target's own type; an unknown name makes
        // SetValue fail on null.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static Sprite Blank(int w, int h, Color color)
    {
        // The sprite covers the whole texture, with its pivot at the bottom-left corner.
        return Sprite.Create(Fill(w, h, color), new Rect(0, 0, w, h), new Vector2(0, 0));
    }

    static Texture2D Fill(int w, int h, Color color)
    {
        var tex = new Texture2D(w, h);
        // w*h copies of one colour, so every pixel is the same.
        tex.SetPixels(Enumerable.Repeat(color, w * h).ToArray());
        return tex;
    }

    static Text Label(string name, GameObject parent, string text, string tag = null)
    {
        var t = Add<Text>(Make(name, parent, tag));
        t.text = text;
        return t;
    }

    static Image Picture(string name, GameObject parent, Sprite sprite, string tag = null)
    {
        var i = Add<Image>(Make(name, parent, tag));
        i.sprite = sprite;
        return i;
    }

    Button MenuButton(string name, GameObject parent, params UnityEngine.Events.UnityAction[] taps)
    {
        // The "buttonmenu" tag marks menu buttons.
        var b = Add<Button>(Make(name, parent, "buttonmenu"));
        Label(name + "Text", b.gameObject, name);
        foreach (var tap in taps) b.onClick.AddListener(tap);
        // A second button with the same lower-cased name would replace the first in the map.
        menu[name.ToLowerInvariant()] = b;
        return b;
    }

    void Make(IEnumerable<string> settings)
    {
        var white = new Color(1, 1, 1, 1);
        root = Make("SceneRoot", null);
        // The root stays inactive while everything is added and wired, so no component wakes or
        // starts with references still unset.
        root.SetActive(false);

        var startgam = Add<startgamesc>(Make("GameStart", root));
        var funcs = Add<VelnefenFunc>(Make("VelnefenFuncs", root));
        fbset = Add<FacebookSettingsEditor>(Make("FacebookSettingsEditor", root));
        // One object holds most scripts; fbuserpictouch.Start finds OGScores and PostChallenge on
        // it by this name, and VelnefenFunc on "VelnefenFuncs".
        var scripts = Make("FacebookScripts", root);
        ogscores = Add<OGScores>(scripts);
        var post = Add<OGScoresPost>(scripts);
        localscores = Add<LocalScores>(scripts);
        var file = Add<VelnefenFile>(scripts);
        var images = Add<fbImagesGet>(scripts);
        postchallenge = Add<PostChallenge>(scripts);
        askbonus = Add<AskBonus>(scripts);
        sendbonus = Add<SendBonus>(scripts);
        appbonus = Add<appreqBonus>(scripts);
        var active = Add<buttonactive>(scripts);
        ads = Add<AdsManager>(Make("AdsManager", root));

        canvas = Make("Canvas", root);
        var game = Make("Game", canvas);
        Add<ScoreManager>(game);
        Add<Text>(game);

        // The leaderboard grid and its prefabs.
        primecontainer = Make("Scores", canvas);
        // Kept hidden until a menu or post button activates it.
        primecontainer.SetActive(false);
        var title = Label("TitleLeaderboard", primecontainer, "Leaderboard");
        var single = Label("SingleLevelText", primecontainer, "");
        var back = Add<Button>(Make("BackButton", primecontainer));
        Label("BackText", back.gameObject, "Back");
        Label("CloseText", Make("CloseButton", primecontainer), "Close");
        var scroll = Make("ScoresScroll", primecontainer);
        Add<ScrollRect>(scroll);
        designscores = Add<DesignScores>(Make("Scorespanel", scroll));
        // Templates live under the root and are turned into prefabs by MakePrefab before the root
        // wakes.
        var templates = Make("Prefabs", root);
        // The "scorespanel" tag marks the board cell templates.
        var fbuser = Picture("fbuser", templates, Blank(100, 100, white), "scorespanel");
        Add<fbuserpictouch>(fbuser.gameObject);
        var leveltext = Label("leveltext", templates, "", "scorespanel");
        Add<LevelTextTouch>(leveltext.gameObject);
        var scoretext = Label("scoretext", templates, "", "scorespanel");
        var bonusimg = Picture("bonusimg", templates, Blank(35, 35, new Color(1, 0.8f, 0, 1)), "scorespanel");
        var bonustext = Label("bonustext", templates, "", "scorespanel");
        var nametext = Label("nametext", templates, "", "scorespanel");
        Add<nameboldtext>(nametext.gameObject);

        // Messages, progress and the panels that code opens.
        var progress = Make("Progress", canvas);
        Label("ProgressText", progress, "");
        progress.SetActive(false);
        var create = Make("CreateScores", canvas);
        Label("CreateText", create, "");
        create.SetActive(false);
        auxPanel = Make("Aux", canvas);
        Label("AuxText", auxPanel, "");
        Add<RawImage>(Make("AuxPicture", auxPanel));
        Label("OkText", Make("OkButton", auxPanel), "OK");
        Label("CancelText", Make("CancelButton", auxPanel), "Cancel");
        var auxBonus = Make("AuxBonusButtons", auxPanel);
        Label("AskText", auxBonus, "Ask bonus");
        Label("SendText", auxBonus, "Send bonus");
        auxPanel.SetActive(false);

        // The bonus requests panel, its arrows and tiles.
        var bonus = Make("Bonus", canvas);
        ((RectTransform)bonus.transform).sizeDelta = new Vector2(900, 600);
        // GiveBonusRend and Panel share one object with the arrows and tiles beneath it.
        givebonusrend = Add<GiveBonusRend>(bonus);
        bonuspanel = Add<Panel>(bonus);
        var getimg = Picture("GetBonusImg", bonus, Blank(10, 10, white));
        var giveimg = Picture("GiveBonusImg", bonus, Blank(10, 10, white));
        var left = Add<leftArrow>(Picture("LeftArrow", bonus, Blank(10, 10, white)).gameObject);
        var right = Add<rigthArrow>(Picture("RightArrow", bonus, Blank(10, 10, white)).gameObject);
        // With a null sprite, Screen does not show this image until a sprite is set.
        var bonususer = Picture("BonusUser", templates, null, "fbuserpanel");
        var bonuscheck = Picture("BonusCheck", templates, Blank(10, 10, white), "fbcheckpanel");
        Add<fbusertouch>(bonuscheck.gameObject);
        var bonusname = Label("BonusName", templates, "", "fbuserpanel");
        var bonustype = Picture("BonusType", templates, null, "fbuserpanel");

        var select = Make("SelectBonusCont", canvas);
        Add<Image>(select);
        // Created inactive; it is shown only when the selection panel is opened.
        var selectbonus = Add<selectbonus>(select);
        var bonusbutton = Picture("BonusButton", templates, null);
        Add<selectbonusSc>(bonusbutton.gameObject);
        Label("Count", bonusbutton.gameObject, "");
        select.SetActive(false);

        // The list view: two lists and the player's header.
        listPanel = Make("List", canvas);
        var adapter = Add<LeaderBoardAdapter>(listPanel);
        var header = Make("Header", listPanel);
        var top = Add<TopPanelView>(header);
        var avatar = Picture("Avatar", header, null);
        var hname = Label("Name", header, "");
        var rank = Label("Rank", header, "");
        var current = Label("CurrentScore", header, "");
        var lifetime = Label("LifetimeScore", header, "");
        // TopPanelView's fields are private, so Set fills them by name.
        Set(top, "_avatarIcon", avatar);
        Set(top, "_nameText", hname);
        Set(top, "_rankScoreText", rank);
        Set(top, "_currentScoreText", current);
        Set(top, "_lifetimeScoreText", lifetime);
        // The header's five parts are the objects this view shows and hides together.
        Set(top, "_visualObjectsToShowHide", new[] { avatar.gameObject, hname.gameObject, rank.gameObject, current.gameObject, lifetime.gameObject });
        Label("LifetimeTitle", listPanel, "Lifetime");
        // Each list gets its own scroll view, and its content transform is returned to the
        // adapter.
        adapter.lifetimeContent = ListScroll("Lifetime", adapter);
        Label("CurrentTitle", listPanel, "Current");
        adapter.currentContent = ListScroll("Current", adapter);
        var item = Make("ListItem", templates);
        var view = Add<LeaderBoardItemView>(item);
        Set(view, "_rankText", Label("Rank", item, ""));
        Set(view, "_iconImage", Picture("Icon", item, null));
        Set(view, "_nameText", Label("Name", item, ""));
        Set(view, "_scoreText", Label("Score", item, ""));
        // List rows are built from this view on the template.
        Set(adapter, "_itemPrefab", view);
        listPanel.SetActive(false);

        // The composed challenge picture: background, stars, fonts and the text camera.
        var merge = Make("MergeImg", root);
        mergeimg = Add<mergeImg>(merge);
        // The preview object gets a RawImage for the composed picture.
        mergeimg.challDebug = Make("ChallPreview", merge);
        Add<RawImage>(mergeimg.challDebug);
        // Background 940x530 and a 940x90 text target for the camera, with stars 230x60.
        mergeimg.background = Fill(940, 530, new Color(0.1f, 0.2f, 0.5f, 1));
        mergeimg.chall3stars = Fill(230, 60, new Color(1, 0.85f, 0, 1));
        mergeimg.myFont = new Font();
        mergeimg.fontTx = Fill(256, 256, new Color());
        mergeimg.myFont40 = new Font();
        mergeimg.fontTx40 = Fill(256, 256, new Color());
        mergeimg.m_TextGenCanvas = Make("TextGenCanvas", merge);
        mergeimg.m_TextGenText = Add<Text>(mergeimg.m_TextGenCanvas);
        mergeimg.m_TextGenText.font = mergeimg.myFont;
        // The text canvas and camera stay inactive and disabled after setup.
        mergeimg.m_TextGenCanvas.SetActive(false);
        mergeimg.m_TextGenCamera = Add<Camera>(Make("TextGenCamera", merge));
        // A 940x90 target with a 24-bit depth buffer.
        mergeimg.m_TextGenCamera.targetTexture = new RenderTexture(940, 90, 24);
        mergeimg.m_TextGenCamera.enabled = false;
        // The celebration picture is a plain 480x480 fill.
        postchallenge.imgCelebrateOG = Fill(480, 480, new Color(0.9f, 0.5f, 0.1f, 1));

        // Sliders, leaderboard select and the menu.
        slidersPanel = Make("Sliders", canvas);
        Label("SliderTitleText", slidersPanel, "");
        // Score runs 0..5000 from 0, level 1..10 from 1, and bonus 0..100 from 0; each label gets
        // its slider object.
        scoreLabel = SliderWith<slidscoresc>("Score", 5000, 0, out scoreSlider);
        scoreLabel.sliderscoreto = scoreSlider.gameObject;
        levelLabel = SliderWith<slidelevelsc>("Level", 10, 1, out levelSlider);
        levelLabel.sliderlevelto = levelSlider.gameObject;
        bonusLabel = SliderWith<slidbonussc>("Bonus", 100, 0, out bonusSlider);
        bonusLabel.sliderbonusto = bonusSlider.gameObject;
        postButton = Add<Button>(Make("PostButton", slidersPanel));
        Label("PostText", postButton.gameObject, "Post");
        var postsc = Add<PostButtonsc>(postButton.gameObject);
        postsc.localscores = localscores;
        postsc.sliderpanel = slidersPanel;
        // This listener is added to the post button after PostButtonsc is attached.
        postButton.onClick.AddListener(() => primecontainer.SetActive(true));

        boardsPanel = Make("Boards", canvas);
        boardSlider = Add<Slider>(Make("BoardSlider", boardsPanel));
        // The board slider starts at 1 before any "board" command.
        boardSlider.value = 1;
        var boardtext = Add<sliderSelectlb>(Label("BoardText", boardsPanel, "").gameObject);
        boardtext.sliderleadbto = boardSlider.gameObject;
        boardtext.fbset = fbset;
        boardtext.localsScpt = localscores;
        boardtext.ogscores = ogscores;
        boardsPanel.SetActive(false);

        var menuPanel = Make("Menu", canvas);
        sliders = Add<SlidersPanelsc>(menuPanel);
        sliders.sliderpanel = slidersPanel;
        boards = Add<SliderSelectLeadb>(menuPanel);
        boards.sliderselectleaderb = boardsPanel;
        // Each menu button gets its listeners in the order given, which is the order they run.
        MenuButton("Show", menuPanel, () => primecontainer.SetActive(true), localscores.localScoresbuttonGet);
        MenuButton("Finish", menuPanel, () => primecontainer.SetActive(true), localscores.PostMyScores);
        MenuButton("List", menuPanel, () => listPanel.SetActive(true));
        MenuButton("Ask", menuPanel, askbonus.askbonusreq);
        MenuButton("GetBonus", menuPanel, appbonus.fbgetbonus);
        MenuButton("GiveBonus", menuPanel, appbonus.fbgivebonus);

        var com = Make("Com", canvas);
        Label("ComText", com, "");
        var comClose = Make("ComClose", com);
        Label("ComCloseText", comClose, "Close");
        var comProgress = Make("ComProgress", com);
        Label("ComProgressText", comProgress, "...");
        // Created inactive, like the login and loading panels; FacebookSettingsEditor shows them
        // as needed.
        com.SetActive(false);
        var login = Make("Login", canvas);
        Label("LoginText", login, "Login to Facebook");
        login.SetActive(false);
        var loading = Make("Loading", canvas);
        Label("LoadingText", loading, "Loading ...");
        loading.SetActive(false);

        // The Inspector's references.
        fbset.ogscores = ogscores; fbset.andyfunc = funcs; fbset.andyfile = file; fbset.fbimagesget = images;
        fbset.comPanel = com; fbset.comCloseButton = comClose; fbset.comProgress = comProgress;
        fbset.loginPanel = login; fbset.loadingScreen = loading; fbset.auxPanel = auxPanel; fbset.auxBonusButtons = auxBonus;
        // The network code reads these settings; a NAME=VALUE argument applied below can override
        // any of them.
        fbset.fbAppID = "1234567890123456";
        fbset.webAddress = "http://127.0.0.1:5081";
        fbset.phpUsersId = "web"; fbset.phpPass = "webpass";
        fbset.ftpServer = "ftp://127.0.0.1:2121/";
        fbset.ftpUsersId = "ftpuser"; fbset.ftpPass = "ftppass";
        ogscores.fbset = fbset; ogscores.andyfunc = funcs; ogscores.ogscorespost = post; ogscores.localsScpt = localscores;
        ogscores.designscores = designscores; ogscores.fbimagesget = images; ogscores.primecontainer = primecontainer; ogscores.andyfile = file;
        ogscores.allScoresValue = "1234567890123456|standinsecret";
        post.andyfunc = funcs; post.fbset = fbset; post.ogscores = ogscores; post.localsScpt = localscores; post.designscores = designscores;
        post.primecontainer = primecontainer; post.andyfile = file; post.panelButtons = create; post.buttonactive = active; post.startgam = startgam;
        localscores.andyfunc = funcs; localscores.ogscores = ogscores; localscores.ogscorespost = post; localscores.fbset = fbset;
        localscores.startgam = startgam; localscores.andyfile = file; localscores.buttonactive = active; localscores.designscores = designscores;
        file.andyfunc = funcs; file.ogscores = ogscores; file.fbimagesget = images; file.localsScpt = localscores; file.fbset = fbset;
        images.andyfunc = funcs; images.andyfile = file; images.fbset = fbset; images.progresschall = progress; images.postchallenge = postchallenge;
        postchallenge.andyfunc = funcs; postchallenge.fbset = fbset; postchallenge.ogscores = ogscores; postchallenge.mergeimg = mergeimg;
        postchallenge.progresschall = progress; postchallenge.fbimageget = images; postchallenge.designscores = designscores;
        postchallenge.askbonus = askbonus; postchallenge.sendbonus = sendbonus;
        askbonus.facebookset = fbset; askbonus.givebonusrend = givebonusrend; askbonus.andyfunc = funcs; askbonus.startgam = startgam;
        askbonus.buttonactive = active; askbonus.selectbonusCont = select; askbonus.selectbonusitem = selectbonus;
        sendbonus.facebookset = fbset; sendbonus.askbonus = askbonus; sendbonus.andyfile = file; sendbonus.selectbonusitem = selectbonus;
        appbonus.andyfunc = funcs; appbonus.givebonusrend = givebonusrend; appbonus.fbimagesget = images; appbonus.startgam = startgam;
        appbonus.buttonactive = active; appbonus.fbset = fbset;
        active.startgam = startgam; active.fbset = fbset;
        designscores.fbset = fbset; designscores.fbuser = fbuser.gameObject; designscores.leveltext = leveltext.gameObject;
        designscores.scotetextlb = scoretext.gameObject; designscores.singleleveltxt = single.gameObject; designscores.bonusimg = bonusimg.gameObject;
        designscores.bonustext = bonustext.gameObject; designscores.nameusertext = nametext.gameObject; designscores.andyfunc = funcs;
        designscores.fbimagesget = images; designscores.ogscores = ogscores; designscores.localsScpt = localscores;
        designscores.primecontainer = primecontainer; designscores.startgam = startgam; designscores.andyfile = file;
        designscores.buttonactive = active; designscores.backbutton = back.gameObject; designscores.titleleaderb = title.gameObject;
        givebonusrend.fbuser = bonususer.gameObject; givebonusrend.fbuserCheck = bonuscheck.gameObject; givebonusrend.bonusNames = bonusname.gameObject;
        givebonusrend.appbonus = appbonus; givebonusrend.andyfunc = funcs; givebonusrend.fbset = fbset; givebonusrend.fbimagesget = images;
        givebonusrend.panel = bonuspanel; givebonusrend.leftarrow = left; givebonusrend.rigtharrow = right;
        givebonusrend.givebonusimg = giveimg.gameObject; givebonusrend.getbonusimg = getimg.gameObject; givebonusrend.bonusTypeImg = bonustype.gameObject;
        bonuspanel.givebonusrend = givebonusrend; bonuspanel.startgam = startgam; bonuspanel.buttonactive = active;
        left.givebonusrend = givebonusrend; left.rigtharrow = right;
        right.givebonusrend = givebonusrend; right.leftarrow = left;
        selectbonus.BonusButton = bonusbutton.gameObject; selectbonus.fbset = fbset;
        mergeimg.ogscores = ogscores; mergeimg.andyfunc = funcs; mergeimg.fbimagesget = images; mergeimg.designscores = designscores; mergeimg.fbset = fbset;

        // Settings are applied after all wiring and before bonus images are made, so a
        // bonusNamesDict argument gets one image per new key.
        foreach (var setting in settings) Apply(setting);
        foreach (var type in fbset.bonusNamesDict.Keys)
            fbset.bonusImgsDict[type] = Blank(35, 35, new Color(0.2f * type % 1, 0.6f, 1 - 0.15f * type, 1));

        // Prefabs are made from the templates while the root is still inactive.
        FrameLoop.MakePrefab(templates);
        // Activation wakes every component, and FacebookSettingsEditor.Start then begins sign-in.
        root.SetActive(true);
    }

    T SliderWith<T>(string name, float max, float value, out Slider slider) where T : MonoBehaviour
    {
        // Each slider and its label sit directly on the sliders panel.
        slider = Add<Slider>(Make(name + "Slider", slidersPanel));
        slider.maxValue = max;
        slider.value = value;
        // The label component T sits on a Text named "<name>Text".
        return Add<T>(Add<Text>(Make(name + "Text", slidersPanel)).gameObject);
    }

    RectTransform ListScroll(string name, LeaderBoardAdapter adapter)
    {
        var scroll = Make(name + "Scroll", listPanel);
        Add<ScrollRect>(scroll);
        // The adapter is private on ScrollViewSupport, so Set fills it by name.
        Set(Add<ScrollViewSupport>(scroll), "_leaderBoardAdapter", adapter);
        return (RectTransform)Make(name + "Content", scroll).transform;
    }

    // NAME=VALUE sets a FacebookSettingsEditor field; bonusNamesDict takes names separated by commas.
    void Apply(string setting)
    {
        // A setting without '=' gives -1 here, and Substring then throws.
        int eq = setting.IndexOf('=');
        var name = setting.Substring(0, eq);
        var value = setting.Substring(eq + 1);
        // Only public instance fields are found; an unknown name gives null, which fails only in
        // the last branch.
        var field = typeof(FacebookSettingsEditor).GetField(name);
        if (name == "bonusNamesDict")
        {
            fbset.bonusNamesDict = new Dictionary<int, string>();
            // Keys follow the order given: "Life,Coin" gives {1: Life, 2: Coin}. Repeated names
            // get separate keys.
            foreach (var bonusname in value.Split(',')) fbset.bonusNamesDict[fbset.bonusNamesDict.Count + 1] = bonusname;
        }
        else if (name == "getbonusinventory") fbset.getbonusinventory = value.Split(',').ToList();
        else field.SetValue(fbset, Convert.ChangeType(value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
    }
}
