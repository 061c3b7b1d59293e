/*
 * Reads one text command, drives the running scene through the engine host, and prints every state
 * entry the command changed. Run takes a State snapshot first, sends the first word to Frames,
 * Drag, Touch, Click or Combine, then compares a fresh snapshot against the first and prints only
 * the differences. Drag, Touch and Click each end by stepping the host so the game reacts before
 * that comparison. Combine and state print their own output and skip the comparison. A malformed
 * command prints a usage line instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ch.sycoforge.Decal;
using rentevik.circle.hero;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The host events the example passes on, one command a line, each followed by what changed.
/// </summary>
public static class Commands
{
    public static void Run(string line)
    {
        // Empty words are dropped, so "  frames   3 " gives ["frames", "3"]; a blank line returns
        // before any state is read.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        // The snapshot is taken before the command runs, so "state" prints the scene as it stood
        // before this line.
        Dictionary<string, string> before = State();
        try
        {
            switch (words[0])
            {
                case "frames":
                    Frames(int.Parse(words[1]));
                    break;
                case "drag":
                    Drag(float.Parse(words[1]));
                    break;
                case "touch":
                    Touch(words[1]);
                    break;
                case "click":
                    // The optional third word becomes the argument, so "click
                    // SkinButtonLevels.Purchase 12" passes 12 and "click MainMenu.Play" passes
                    // null.
                    Click(words[1], words.Length > 2 ? int.Parse(words[2]) : (int?)null);
                    break;
                case "combine":
                    Combine(int.Parse(words[1]));
                    // Returning here skips the comparison; Combine prints the vertex count of each
                    // root it made.
                    return;
                case "state":
                    foreach (KeyValuePair<string, string> pair in before)
                    {
                        Console.WriteLine(pair.Key + ": " + pair.Value);
                    }

                    return;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            // A missing word ends up here as an IndexOutOfRangeException from words[1], and a word
            // that is not a number as a FormatException. Any other exception, such as one that
            // reflection wraps while Click invokes the method, is not caught here and leaves Run.
            Console.WriteLine("? " + e.Message + " (commands: frames N, drag DX, touch WHAT, click TYPE.METHOD [N], combine N, state)");
            return;
        }

        foreach (KeyValuePair<string, string> pair in State())
        {
            // A key absent before prints "-" as its old value, so a pref first written by the
            // command shows as "pref rate: - -> 1".
            if (!before.TryGetValue(pair.Key, out string old) || old != pair.Value)
            {
                Console.WriteLine(pair.Key + ": " + (old ?? "-") + " -> " + pair.Value);
            }
        }
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Step();
        }
    }

    /// <summary>
    /// Presses the mouse mid-screen, moves it dx pixels over two frames and releases it.
    /// </summary>
    public static void Drag(float dx)
    {
        // The drag starts from the screen centre; only x moves, and y stays put.
        float x = Screen.width / 2f;
        float y = Screen.height / 2f;
        EngineHost.Press(x, y);
        EngineHost.Step();
        // The pointer moves half of dx per frame, so "drag 100" moves it 50 pixels, then another
        // 50, before the release.
        EngineHost.Move(x + dx / 2, y);
        EngineHost.Step();
        EngineHost.Move(x + dx, y);
        EngineHost.Step();
        EngineHost.Release();
        EngineHost.Step();
    }

    /// <summary>
    /// The hero's trigger meets the nearest enabled collider of that kind, as Unity's physics
    /// would tell it.
    /// </summary>
    public static void Touch(string what)
    {
        Transform hero = Player.instance.transform;
        // Colliders are sorted by distance to the hero, and the closest one that passes the filter
        // is taken; the hero's own collider is excluded.
        Collider hit = Object.FindObjectsOfType<Collider>()
            .Where(c => c.enabled && c.transform != hero && Is(c, what))
            .OrderBy(c => Vector3.Distance(c.transform.position, hero.position))
            .FirstOrDefault();
        if (hit == null)
        {
            throw new ArgumentException("no " + what + " to touch");
        }

        // The collider is delivered through SendMessage to the hero's object rather than through
        // physics, then one frame is stepped so the effects show in the state.
        hero.gameObject.SendMessage("OnTriggerEnter", hit);
        EngineHost.Step();
    }

    static bool Is(Collider c, string what)
    {
        switch (what)
        {
            case "platform":
                // Scene0 puts every platform segment on layer 9, and trap segments share that
                // layer, so a trap component rules a segment out of "platform".
                return c.gameObject.layer == 9 && c.GetComponent<Trap>() == null;
            case "trap":
                return c.GetComponent<Trap>() != null;
            case "end":
                // The cage prefab carries End as well as Cage, so "end" must exclude Cage or it
                // could pick a cage.
                return c.GetComponent<End>() != null && c.GetComponent<Cage>() == null;
            case "cage":
                return c.GetComponent<Cage>() != null;
            case "coin":
            case "speed":
            case "armor":
            case "time":
                // The bonus type name is lower-cased before the comparison, so BonusType.Armor
                // matches "armor"; a collider without a Bonus gives null and never matches.
                return c.GetComponent<Bonus>()?.bonusType.ToString().ToLower() == what;
            default:
                // The word is checked only when some collider reaches Is. If no enabled collider
                // other than the hero exists, an unknown word gives "no X to touch" instead of
                // this message.
                throw new ArgumentException("touch takes platform, trap, end, cage, coin, speed, armor or time");
        }
    }

    /// <summary>
    /// A button press: the public method of the active component of that type. The argument goes
    /// to a method that takes one; for a skin button it picks the button by index.
    /// </summary>
    public static void Click(string target, int? argument = null)
    {
        string[] parts = target.Split('.');
        // The first part of target is matched against the component's simple type name, and only
        // enabled components count; the last part names the method.
        MonoBehaviour[] candidates = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.GetType().Name == parts[0] && b.enabled).ToArray();
        // GetMethod looks up a public method by name on the first candidate's type; every
        // candidate has that same type.
        MethodInfo method = candidates.FirstOrDefault()?.GetType().GetMethod(parts[parts.Length - 1]);
        if (method == null)
        {
            throw new ArgumentException("no active " + target);
        }

        bool takesArgument = method.GetParameters().Length == 1;
        // A method with one parameter gets the argument and runs on the first candidate. A method
        // without one uses the argument to pick the candidate whose public index field equals it,
        // so "click SkinButtonLevels.Purchase 12" presses the button of skin 12.
        MonoBehaviour button = takesArgument || argument == null ? candidates[0]
            : candidates.FirstOrDefault(b => (int)b.GetType().GetField("index").GetValue(b) == argument);
        if (button == null)
        {
            throw new ArgumentException("no " + parts[0] + " with index " + argument);
        }

        // A one-parameter method called without an argument receives 0.
        method.Invoke(button, takesArgument ? new object[] { argument ?? 0 } : null);
        EngineHost.Step();
    }

    /// <summary>
    /// Lays count projector decals, a quad each, over two blank atlases and combines them.
    /// </summary>
    public static List<GameObject> Combine(int count)
    {
        // Two atlases with fresh materials; decal i uses atlases[i % 2], so "combine 3" puts
        // decals 0 and 2 on atlas0 and decal 1 on atlas1.
        DecalTextureAtlas[] atlases = Enumerable.Range(0, 2).Select(i => new DecalTextureAtlas { name = "atlas" + i, Material = new Material() }).ToArray();
        // A flat unit quad with four vertices and two triangles is shared by every projector.
        var quad = new Mesh
        {
            vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
        var decals = new List<EasyDecal>();
        for (int i = 0; i < count; i++)
        {
            EasyDecal decal = new GameObject("Decal" + i, typeof(EasyDecal)).GetComponent<EasyDecal>();
            // Decal i stands at x = i, so the decals do not overlap.
            decal.transform.position = new Vector3(i, 0, 0);
            decal.Source = SourceMode.Projector;
            decal.Projector = new DecalProjector { Mesh = quad };
            decal.Atlas = atlases[i % 2];
            decals.Add(decal);
        }

        // The combined roots are returned as well as printed, so callers can inspect the meshes.
        List<GameObject> roots = RuntimeDecalCombiner.Combine(decals);
        foreach (GameObject root in roots)
        {
            Console.WriteLine(root.name + ": " + root.GetComponent<MeshFilter>().sharedMesh.vertices.Length + " vertices");
        }

        return roots;
    }

    /// <summary>
    /// What a player sees: progress, labels, open menus, and the PlayerPrefs.
    /// </summary>
    public static Dictionary<string, string> State()
    {
        Player player = Player.instance;
        // The tower's facing is its rotated forward vector; atan2(x, z) turns it into a heading,
        // so a 90-degree turn about y gives forward (1, 0, 0) and "90 degrees".
        Vector3 facing = MainCilinder.instance.transform.rotation * Vector3.forward;
        // The hero shows its height while the Player component is enabled and "dead" otherwise.
        // Progress pairs the percent label with the fill width out of the 180 that Scene0 starts
        // it at.
        var state = new Dictionary<string, string>
        {
            ["level"] = "" + player.level,
            ["score"] = "" + player.score,
            ["best"] = "" + PlayerPrefs.GetInt("best"),
            ["coins"] = "" + player.coins,
            ["skin"] = "" + PlayerPrefs.GetInt("skin"),
            ["hero"] = player.enabled ? "y " + player.transform.position.y.ToString("F1") : "dead",
            ["tower"] = (Math.Atan2(facing.x, facing.z) * 180 / Math.PI).ToString("F0") + " degrees",
            ["score label"] = player.scoreLabel.text,
            ["best label"] = player.bestLabel.gameObject.activeInHierarchy ? player.bestLabel.text : "hidden",
            ["progress"] = Level.instance.percentLabel.text + " " + Level.instance.fill.sizeDelta.x + "/180",
            ["level labels"] = player.currentLevelLabel.text + " > " + player.nextLevelLabel.text,
            ["timer"] = player.timerView.activeSelf ? player.timerText.text : "off",
            ["shield"] = player.shield.activeSelf ? "on" : "off",
            ["tail"] = player.tail.activeSelf ? "on" : "off",
            ["menus"] = string.Join(" ", Object.FindObjectsOfType<MonoBehaviour>()
                .Where(b => b is MainMenu || b is MarketMenu || b is NewSkinMenu || b is RateMenu || b is GameOverMenu || b is NextLevelMenu)
                .Select(b => b.GetType().Name + (b is NextLevelMenu ? " \"" + player.finishMenu.GetComponent<NextLevelMenu>().finishLabel.text + "\"" : "")))
        };
        // Every pref the host holds is added under a "pref " prefix, so pref writes show up in
        // Run's comparison alongside the labels.
        foreach (KeyValuePair<string, int> pref in EngineHost.Prefs)
        {
            state["pref " + pref.Key] = "" + pref.Value;
        }

        return state;
    }
}
