/*
 * Runs a headless game session driven by text commands. The constructor resets the engine, sends
 * its output and log to the given writers, and registers the scenes and the command table. It then
 * loads scene 0 and steps one frame. Execute splits a line into words and looks up the handler. It
 * runs the handler inside the engine loop, turning HostException and FormatException into one-line
 * replies, then steps a frame. Find and IsVisible turn names into objects the player could see,
 * and Show and Board print what is on screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// One launch of the game: a clean engine with the scenes registered and scene 0 loaded, and the
    /// player's commands, one a line. What the player would see is written to the output.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Each handler gets the line split on spaces and the whole trimmed line. AddCommand
        /// overwrites any entry with the same name.
        /// </summary>
        private readonly Dictionary<string, Action<string[], string>> commands = new Dictionary<string, Action<string[], string>>();
        private readonly TextWriter output;

        public bool Quit { get; private set; }

        public Session(TextWriter output, TextWriter log = null)
        {
            this.output = output;
            Engine.Reset();
            Engine.Out = output;
            Engine.Log = log ?? Console.Error;
            Scenes.Register();

            commands["click"] = (a, rest) => Click(Arg(a, 1));
            // Rest skips the words "type" and NAME, so the typed text keeps its inner spaces:
            // "type Name hello world" sets the text to "hello world".
            commands["type"] = (a, rest) => Field<InputField>(Arg(a, 1)).text = Rest(rest, 2);
            // Any word other than "on", including a misspelt one, turns the toggle off.
            commands["toggle"] = (a, rest) => Interactable(Field<Toggle>(Arg(a, 1))).isOn = Arg(a, 2) == "on";
            // Parsing with the invariant culture means "0.5" is read the same in any locale. A bad
            // number raises FormatException, which Execute reports as a reply.
            commands["slide"] = (a, rest) => Interactable(Field<Slider>(Arg(a, 1))).value = float.Parse(Arg(a, 2), CultureInfo.InvariantCulture);
            commands["square"] = (a, rest) => Square(int.Parse(Arg(a, 1)), int.Parse(Arg(a, 2)));
            commands["wait"] = (a, rest) => Engine.Run(double.Parse(Arg(a, 1), CultureInfo.InvariantCulture));
            commands["show"] = (a, rest) => Show(a.Length > 1 ? Arg(a, 1) : null);
            commands["board"] = (a, rest) => Board();
            commands["pause"] = (a, rest) => Engine.RunOnLoop(() => Engine.SendToAll("OnApplicationPause", true));
            commands["resume"] = (a, rest) => Engine.RunOnLoop(() => Engine.SendToAll("OnApplicationPause", false));
            commands["quit"] = (a, rest) => Quit = true;
            // Commands.Register runs after the built-in entries, so any command it adds under an
            // existing name replaces the built-in one.
            Commands.Register(this);

            // The first frame is stepped here, so scene 0 has run once before the first command
            // arrives.
            Engine.LoadNow(0);
            Engine.Step();
        }

        /// <summary>Adds a command, as the parts of the host for the other players and servers do.</summary>
        public void AddCommand(string name, Action<string[], string> run) => commands[name] = run;

        /// <summary>Runs one command line, then one frame; a wrong command is answered, not thrown.</summary>
        public void Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without stepping a frame, so
            // scripts can hold comments.
            if (line.Length == 0 || line.StartsWith("#")) return;
            // args[0] always exists here, because the trimmed line is non-empty and has no leading
            // space.
            string[] args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (!commands.TryGetValue(args[0], out Action<string[], string> run))
            {
                output.WriteLine("unknown command: " + args[0] + " (" + string.Join(", ", commands.Keys) + ")");
                return;
            }
            string refused = null;
            // Only HostException and FormatException are caught and turned into replies. Other
            // exception types are not caught here.
            Engine.RunOnLoop(() =>
            {
                try { run(args, line); }
                catch (HostException e) { refused = e.Message; }
                catch (FormatException e) { refused = args[0] + ": " + e.Message; }
            });
            // A refused command steps no frame, so the game state stays as it was before the line.
            if (refused != null)
            {
                output.WriteLine(refused);
                return;
            }
            // wait has already run the engine for its seconds, and quit only sets the flag, so
            // neither steps an extra frame.
            if (args[0] == "wait" || args[0] == "quit") return;
            string scene = Engine.ActiveScene;
            Engine.Step();
            // When the step changed the active scene, a second step gives the new scene a frame
            // before the next command.
            if (Engine.ActiveScene != scene) Engine.Step();
        }

        /// <summary>
        /// A missing word is reported rather than thrown as an index error: "click" alone answers
        /// "missing argument 1 of click".
        /// </summary>
        public static string Arg(string[] args, int i) => i < args.Length ? args[i] : throw new HostException("missing argument " + i + " of " + args[0]);

        /// <summary>The rest of the line after the given number of words and the one space that follows them, spaces kept.</summary>
        public static string Rest(string line, int words)
        {
            // When the line has fewer words than asked, the result is "". For "type Name", after
            // skipping "type" no space remains, so nothing is typed.
            string rest = line;
            for (int i = 0; i < words; i++)
            {
                rest = rest.TrimStart();
                int space = rest.IndexOf(' ');
                if (space < 0) return "";
                rest = rest.Substring(space + 1);
            }
            return rest;
        }

        #region Finding objects

        /// <summary>NAME, or NAME:N for the Nth visible object of that name.</summary>
        public static GameObject Find(string name)
        {
            // "Ok:2" picks the second visible object named "Ok". The colon must come after the
            // first character and be followed by a number, otherwise the whole string is the name.
            int index = 1;
            int colon = name.LastIndexOf(':');
            if (colon > 0 && int.TryParse(name.Substring(colon + 1), out int n)) { index = n; name = name.Substring(0, colon); }
            var all = Engine.AllObjects.Where(o => o.name == name).ToList();
            var visible = all.Where(IsVisible).ToList();
            if (visible.Count >= index) return visible[index - 1];
            // With no visible match, NAME alone falls back to the first hidden object of that
            // name. That is why Click and Field check visibility again and answer "is not active".
            // NAME:N with N above 1 fails here even when hidden matches exist.
            if (all.Count > 0 && index == 1) return all[0];
            throw new HostException("no object named " + name);
        }

        /// <summary>Active, under no hidden panel, and drawn over by no shown full-screen panel.</summary>
        public static bool IsVisible(GameObject go)
        {
            if (!go.activeInHierarchy) return false;
            // The walk goes from the object up to its root. A hidden UIElement on any ancestor, or
            // a shown full-screen panel after any ancestor among its siblings, hides the object.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                UIElement panel = t.GetComponent<UIElement>();
                if (panel != null && !panel.isVisible) return false;
                if (t.parent != null && DrawnOver(t)) return false;
            }
            return true;
        }

        /// <summary>The engine draws later siblings on top, so a later full-screen panel that is shown hides t.</summary>
        private static bool DrawnOver(Transform t)
        {
            // later becomes true only after t itself is passed, so only siblings after t count. t
            // never counts against itself.
            bool later = false;
            for (int i = 0; i < t.parent.childCount; i++)
            {
                Transform sibling = t.parent.GetChild(i);
                // The UIElement is read without a null check. Ui.Panel adds FullScreen only to
                // objects that already have a UIElement.
                if (later && sibling.gameObject.activeSelf && sibling.GetComponent<Ui.FullScreen>() != null && sibling.GetComponent<UIElement>().isVisible) return true;
                later |= sibling == t;
            }
            return false;
        }

        private static T Field<T>(string name) where T : Component
        {
            // The component type is checked before visibility, so a wrong type is reported even
            // for a hidden object.
            GameObject go = Find(name);
            T c = go.GetComponent<T>();
            if (c == null) throw new HostException(name + " is not a " + typeof(T).Name);
            if (!IsVisible(go)) throw new HostException(name + " is not active");
            return c;
        }

        private static T Interactable<T>(T selectable) where T : Selectable
        {
            if (!selectable.interactable) throw new HostException(selectable.name + " is not interactable");
            return selectable;
        }

        #endregion

        #region Player input

        private void Click(string name)
        {
            GameObject go = Find(name);
            if (!IsVisible(go)) throw new HostException(name + " is not active");
            // The checks run in a fixed order: Button, Toggle, UIButton, UIToggle. Only Button and
            // Toggle are refused when they are not interactable.
            if (go.GetComponent<Button>() is Button button)
                Interactable(button).onClick.Invoke();
            else if (go.GetComponent<Toggle>() is Toggle toggle)
                Interactable(toggle).isOn = !toggle.isOn;
            else if (go.GetComponent<UIButton>() is UIButton uiButton)
                uiButton.OnClick.Invoke();
            else if (go.GetComponent<UIToggle>() is UIToggle uiToggle)
            {
                // isOn is flipped before OnClick runs, so its listeners see the new state.
                uiToggle.isOn = !uiToggle.isOn;
                uiToggle.OnClick.Invoke();
            }
            else throw new HostException(name + " cannot be clicked");
        }

        /// <summary>A tap on the centre of board square X,Y, found by the board's own raycast.</summary>
        private static void Square(int x, int y)
        {
            Camera cam = Camera.main;
            if (cam == null) throw new HostException("there is no board camera here");
            // Square x,y has its centre at world (x + 0.5, 0, y + 0.5): square 4,1 is tapped at
            // (4.5, 0, 1.5). The point is projected through the main camera into screen
            // coordinates.
            Input.Tap(cam.WorldToScreenPoint(new Vector3(x + 0.5f, 0, y + 0.5f)));
        }

        #endregion

        #region What the player sees

        private void Show(string name)
        {
            // With a name, the object is printed even when hidden, along with one detail line per
            // component.
            if (name != null)
            {
                GameObject go = Find(name);
                output.WriteLine(Describe(go, true));
                foreach (Component c in go.GetComponents<Component>())
                {
                    string detail = Detail(c);
                    if (detail != null) output.WriteLine("  " + detail);
                }
                return;
            }
            // Without a name, every root is walked together with its descendants. Only visible
            // objects that Describe gives a line for are printed.
            foreach (GameObject go in Engine.AllObjects.Where(o => o.transform.parent == null).SelectMany(o => o.GetComponentsInChildren<Transform>()).Select(t => t.gameObject))
            {
                if (!IsVisible(go)) continue;
                string line = Describe(go, false);
                if (line != null) output.WriteLine(line);
            }
        }

        private static string Describe(GameObject go, bool always)
        {
            // A panel is reported as a panel first, even when it also carries controls. A Text
            // whose parent is an InputField is left out, because the field's own line already
            // shows its text.
            if (go.GetComponent<UIElement>() != null) return "[panel] " + go.name;
            if (go.GetComponent<InputField>() is InputField field) return "[input] " + go.name + ": " + field.text + Off(field);
            if (go.GetComponent<Toggle>() is Toggle toggle) return "[toggle] " + go.name + ": " + (toggle.isOn ? "on" : "off") + Off(toggle);
            if (go.GetComponent<Slider>() is Slider slider) return "[slider] " + go.name + ": " + slider.value.ToString(CultureInfo.InvariantCulture) + Off(slider);
            if (go.GetComponent<Button>() is Button button) return "[button] " + go.name + Off(button);
            if (go.GetComponent<UIButton>() != null || go.GetComponent<UIToggle>() != null) return "[button] " + go.name;
            if (go.GetComponent<Text>() is Text text && text.enabled && !(go.transform.parent?.GetComponent<InputField>() is InputField)) return "[text] " + go.name + ": " + text.text.Replace("\n", "\\n");
            // always is true only when one named object is shown, so plain objects appear only
            // then.
            return always ? "[object] " + go.name + (IsVisible(go) ? "" : " (hidden)") : null;
        }

        private static string Off(Selectable s) => s.interactable ? "" : " (not interactable)";

        private static string Detail(Component c)
        {
            // Derived types come before their bases: SpriteRenderer before Renderer, and Text,
            // Image and UIElement before Behaviour. A RectTransform matches the Transform case.
            switch (c)
            {
                case Text t: return "Text: " + t.text + " " + t.color;
                case Image i: return "Image: " + (i.sprite == null ? "no sprite" : i.sprite.name) + (i.enabled ? "" : " (disabled)") + " " + i.color;
                case SpriteRenderer sr: return "SpriteRenderer: " + sr.color;
                case Renderer r: return "Renderer: " + r.material.color + " " + (r.material.mainTexture == null ? "" : r.material.mainTexture.name);
                case UIElement e: return "UIElement: " + (e.isVisible ? "shown" : "hidden");
                case Transform tr: return "Transform: position " + tr.position + " scale " + tr.localScale + " rotation " + tr.eulerAngles;
                case Behaviour b: return b.GetType().Name + (b.enabled ? "" : " (disabled)");
                default: return c.GetType().Name;
            }
        }

        /// <summary>The pieces as eight ranks, the 8th first: KQRBNP for white, lower case for black.</summary>
        private void Board()
        {
            if (BoardManager.Instance == null || BoardManager.Instance.Chessmans == null) throw new HostException("there is no board here");
            var sb = new StringBuilder();
            // y runs from 7 down so the 8th rank prints first. x runs 0 to 7 across each row. A
            // white king prints as K and a black one as k.
            for (int y = 7; y >= 0; y--)
            {
                for (int x = 0; x < 8; x++)
                {
                    Chessman c = BoardManager.Instance.Chessmans[x, y];
                    // Any piece that is not a King, Queen, Rook, Bishop or Knight prints as P.
                    char letter = c == null ? '.' : c is King ? 'K' : c is Queen ? 'Q' : c is Rook ? 'R' : c is Bishop ? 'B' : c is Knight ? 'N' : 'P';
                    sb.Append(c != null && !c.isWhite ? char.ToLowerInvariant(letter) : letter);
                }
                sb.AppendLine();
            }
            output.Write(sb.ToString());
        }

        #endregion
    }

    /// <summary>A command the host refuses, answered to the player.</summary>
    public class HostException : Exception
    {
        /// <summary>
        /// Execute catches this exception and writes its message, so handlers refuse a command by
        /// throwing it.
        /// </summary>
        public HostException(string message) : base(message) { }
    }
}
