// The host's part: one command a line, each the tap or slider move that a player makes, through
// the component that the scene's button, slider or pointer event would call; then the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class Scene
{
    // The engine's log, kept so that the ads' events (which draw nothing here) can be shown.
    public static readonly StringBuilder log = new StringBuilder();
    /// <summary>
    /// The log length at the start of each Run; Screen shows only the ad lines logged after it.
    /// </summary>
    int logMark;
    /// <summary>
    /// The aux texture written most recently, so that each picture is saved once.
    /// </summary>
    Texture savedPicture;

    /// <summary>
    /// Copies every character written to the error stream into log and still passes it on. The lock
    /// matches the one Screen takes when it reads.
    /// </summary>
    class LogWriter : TextWriter
    {
        readonly TextWriter inner;
        public LogWriter(TextWriter inner) { this.inner = inner; }
        public override Encoding Encoding { get { return inner.Encoding; } }
        public override void Write(char value) { lock (log) log.Append(value); inner.Write(value); }
        public override void Write(string value) { lock (log) log.Append(value); inner.Write(value); }
        /// <summary>
        /// Ends the line with "\n" so Screen's split on '\n' finds the line.
        /// </summary>
        public override void WriteLine(string value) { Write(value + "\n"); }
    }

    static Scene()
    {
        // The static constructor runs before Build, so anything written to Console.Error from the
        // first frame on is captured. Other streams are not captured.
        Console.SetError(new LogWriter(Console.Error));
    }

    static void Tap(GameObject go)
    {
        // Press and release share one position, so distance checks such as fbuserpictouch's
        // 5-pixel limit treat it as a tap.
        var at = new PointerEventData { position = new Vector2(10, 10), pressPosition = new Vector2(10, 10) };
        // Objects without the handler are skipped rather than failing.
        go.GetComponent<IPointerDownHandler>()?.OnPointerDown(at);
        go.GetComponent<IPointerUpHandler>()?.OnPointerUp(at);
    }

    IEnumerable<GameObject> Under(GameObject top)
    {
        // Depth-first pre-order: children are pushed in reverse so they pop in child order. The
        // top object and inactive objects are included.
        var stack = new Stack<Transform>(new[] { top.transform });
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    // A menu button; with the board open over the menu, the player closes the board first.
    string Press(Button button)
    {
        // Tries closing the board once, then checks again and reports the button as disabled if it
        // still is.
        if (!button.interactable && primecontainer.activeInHierarchy) designscores.closepanscores();
        if (!button.interactable) return "(" + button.name + " is disabled)";
        // Listeners run in the order MenuButton added them; for "show", primecontainer is
        // activated before localScoresbuttonGet runs.
        button.onClick.Invoke();
        return null;
    }

    void Slide(Slider slider, string value, Action moved)
    {
        // The frame lets the panel's components start before the value is set.
        if (!slidersPanel.activeInHierarchy) { sliders.sliderspanelopen(); FrameLoop.Frame(); }
        // Parsed with the current culture; a missing or non-numeric argument makes Convert throw.
        slider.value = Convert.ToSingle(value);
        // The label's handler is called directly after the value is set.
        moved();
    }

    // Runs one command and lets frames run until the scene is quiet; gives what the screen shows.
    public string Run(string line, double seconds = 90)
    {
        logMark = log.Length;
        // Runs of spaces are collapsed, so "score   300" gives ["score", "300"].
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line runs no frames and just reports the screen.
        if (words.Length == 0) return Screen();
        var arg = words.Length > 1 ? words[1] : "";
        string note = null;
        switch (words[0])
        {
            case "score": Slide(scoreSlider, arg, scoreLabel.slidescoreset); break;
            case "level": Slide(levelSlider, arg, levelLabel.slidelevelset); break;
            case "bonus": Slide(bonusSlider, arg, bonusLabel.slidebonusset); break;
            case "board":
                if (!boardsPanel.activeInHierarchy) { boards.selectLeaderbOpen(); FrameLoop.Frame(); }
                boardSlider.value = Convert.ToSingle(arg);
                boardsPanel.GetComponentInChildren<sliderSelectlb>().slideleaderbset();
                break;
            case "post": if (!slidersPanel.activeInHierarchy) { sliders.sliderspanelopen(); FrameLoop.Frame(); } note = Press(postButton); break;
            case "finish": note = Press(menu["finish"]); break;
            case "show": note = Press(menu["show"]); break;
            case "list": note = Press(menu["list"]); break;
            case "ask": note = Press(menu["ask"]); break;
            case "getbonus": note = Press(menu["getbonus"]); break;
            case "givebonus": note = Press(menu["givebonus"]); break;
            case "row":
                // Rows are counted from 1 in hierarchy order, so "row 2" clicks items[1].
                var items = Under(listPanel).Select(g => g.GetComponent<LeaderBoardItemView>()).Where(v => v != null).ToList();
                int row = Convert.ToInt32(arg) - 1;
                if (row < items.Count) items[row].OnClick(); else note = "(no row " + arg + ")";
                break;
            case "tap-level":
                // Labels are compared after worldTolevels, so with worlds on, a label "World 1-2"
                // answers "tap-level 2".
                var level = Under(designscores.gameObject).FirstOrDefault(g => g.GetComponent<LevelTextTouch>() != null && fbset.worldTolevels(g.GetComponent<Text>().text) == "Level " + arg);
                if (level != null) Tap(level); else note = "(no level " + arg + " on the board)";
                break;
            // Everything after "tap-user " is kept, so a name with spaces works.
            case "tap-user": note = TapUser(line.Trim().Substring(9)); break;
            case "back": designscores.backButton(); break;
            case "close": designscores.closepanscores(); break;
            // Ends the wait in genPanelAux with this answer.
            case "aux": fbset.auxPanelAnswer(arg); break;
            case "pick":
                var pick = GameObject.Find("bonusType-" + arg);
                if (pick == null) { note = "(no bonus type " + arg + ")"; break; }
                var at = new PointerEventData { position = new Vector2(10, 10), pressPosition = new Vector2(10, 10) };
                pick.GetComponent<selectbonusSc>().OnPointerDown(at);
                // With "hold", 3.3 seconds of frames pass between the press and the release.
                if (words.Length > 2 && words[2] == "hold") FrameLoop.RunFor(3.3);
                pick.GetComponent<selectbonusSc>().OnPointerUp(at);
                break;
            case "check":
                // Tile numbers are per page of 9: page 2, tile 3 gives (2-1)*9+3-1 = 11, so
                // "fbuserCheck-11".
                var check = GameObject.Find("fbuserCheck-" + ((givebonusrend.pageno - 1) * 9 + Convert.ToInt32(arg) - 1));
                if (check != null) Tap(check); else note = "(no tile " + arg + ")";
                break;
            case "next": Tap(givebonusrend.rigtharrow.gameObject); break;
            case "prev": Tap(givebonusrend.leftarrow.gameObject); break;
            case "closebonus": bonuspanel.closepan(); break;
            case "register": ogscores.regUserId(false); break;
            case "sliders": sliders.sliderspanelopen(); break;
            case "sliders-close": postButton.GetComponent<PostButtonsc>().closesliderpanel(); break;
            case "boards": boards.selectLeaderbOpen(); break;
            case "boards-close": boards.selectLeaderbClose(); break;
            case "ads":
                if (arg == "init") AdsManager.Instance.Init();
                else if (arg == "show") AdsManager.Instance.ShowInterstitialAd();
                else AdsManager.Instance.ShowBannerAd();
                break;
            // The invariant culture makes "wait 1.5" parse the same everywhere.
            case "wait": FrameLoop.RunFor(Convert.ToDouble(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
            default:
                // NAME=VALUE changes a setting while the game runs, as the Inspector does in play mode.
                if (words[0].Contains('=')) Apply(words[0]); else note = "(unknown command " + words[0] + ")";
                break;
        }
        // Frames run after every command, with seconds as the limit passed on.
        FrameLoop.RunUntilQuiet(seconds);
        // The note comes first; ad log lines are added only for the ads command.
        return (note == null ? "" : note + "\n") + Screen(words[0] == "ads");
    }

    // A tap on the picture of the first player on the board whose name starts with the given text.
    string TapUser(string name)
    {
        var pictures = Under(designscores.gameObject).Where(g => g.GetComponent<fbuserpictouch>() != null).ToList();
        // The table is read in rows of 8 values; a null table gives the "no picture" message.
        for (int k = 0; ogscores.listOrderLevel != null && k < ogscores.listOrderLevel.Count / 8; k++)
        {
            var rowname = ogscores.listOrderLevel[k * 8 + 1] as string;
            // Static Equals on the boxed cell is true only when it holds an int equal to the
            // instance id.
            var picture = pictures.FirstOrDefault(g => Equals(g.GetInstanceID(), ogscores.listOrderLevel[k * 8 + 6]));
            // Case is ignored and the first row in table order with a picture wins: "pla" matches
            // "Player Two".
            if (rowname.StartsWith(name, StringComparison.OrdinalIgnoreCase) && picture != null) { Tap(picture); return null; }
        }
        return "(no picture of " + name + " on the board)";
    }

    // The active texts (and pictures, as <name>), in order, grouped by the canvas' panels.
    public string Screen(bool withAds = false)
    {
        var screen = new StringBuilder();
        // Only the canvas's direct children are treated as panels.
        for (int i = 0; i < canvas.transform.childCount; i++)
        {
            var panel = canvas.transform.GetChild(i).gameObject;
            var slide = panel.GetComponent<Panel>();
            // A panel with a Panel component also needs panelisopened; being active is not enough.
            if (!panel.activeInHierarchy || (slide != null && !slide.panelisopened)) continue;
            var lines = new List<string>();
            foreach (var go in Under(panel).Where(g => g.activeInHierarchy))
            {
                var text = go.GetComponent<Text>();
                if (text != null && text.enabled && text.text.Length > 0)
                    lines.Add(text.text.Replace("\n", " / ") + (text.fontStyle == FontStyle.BoldAndItalic ? " (bold italic)" : ""));
                var image = go.GetComponent<Image>();
                // An image with alpha 0 is left out, which is how rigthArrow's hidden arrow
                // disappears from the screen.
                if (image != null && image.enabled && image.sprite != null && image.color.a > 0)
                    lines.Add("<" + go.name + " " + image.sprite.texture.width + "x" + image.sprite.texture.height + ">");
            }
            if (lines.Count == 0) continue;
            screen.AppendLine("[" + panel.name + "]");
            foreach (var l in lines) screen.AppendLine("  " + l);
        }
        var shown = auxPanel.GetComponentInChildren<RawImage>();
        // A texture is written only when it differs from the last one saved, so the same picture
        // is not written again on every command.
        if (auxPanel.activeInHierarchy && shown.texture != null && shown.texture != savedPicture)
        {
            savedPicture = shown.texture;
            var path = Path.Combine(Application.persistentDataPath, "aux-picture.png");
            File.WriteAllBytes(path, ((Texture2D)shown.texture).EncodeToPNG());
            screen.AppendLine("  (picture saved to " + path + ")");
        }
        if (withAds)
        {
            screen.AppendLine("[Ads]");
            string logged;
            // Only the text logged since this command began is read.
            lock (log) logged = log.ToString(logMark, log.Length - logMark);
            // Only lines starting with these prefixes are kept.
            foreach (var l in logged.Split('\n').Where(l => l.StartsWith("Handle") || l.StartsWith("Banner") || l.StartsWith("MobileAds")))
                screen.AppendLine("  " + l);
        }
        return screen.ToString();
    }
}
