/*
 * Loads localized strings into a static table keyed as "language-id/type", where each key holds a
 * list of strings. The source is an XML asset, or a strings.xml file in the persistent data path
 * when one exists. Awake picks the language from player prefs or the system language and loads the
 * table. The static Get, Count and GetList read it, falling back to English when the current
 * language has no entry for a key, and Get then substitutes variables set through SetVariable.
 * Wrap is a separate helper that inserts line breaks at spaces.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Xml;
using TMPro;
using UnityEngine;

#endregion

public class Stringy : MonoBehaviour
{
    public static Stringy instance;

    public TextAsset GameStrings;

    public Font currentFont;
    public Font fontEn;
    public Font fontJp;

    public static string currentLanguage = "en";


    /// <summary>
    /// Each list holds one string per repeated entry of the same id, type and language in the XML,
    /// in document order; the pos arguments index into it.
    /// </summary>
    public static Dictionary<string, List<string>> byID = new Dictionary<string, List<string>>();

    public static string overrideFile = "";

    public bool waitingForSteam;

    public static string Get(string id, string type, int pos = 0)
    {
        var result = "error";

        // English is used only when the current language lacks the key entirely; if the key exists
        // but pos is past its end, the result stays "error".
        if (byID.ContainsKey(currentLanguage + "-" + id + "/" + type)) {
            if (byID[currentLanguage + "-" + id + "/" + type].Count > pos)
                result = byID[currentLanguage + "-" + id + "/" + type][pos];
        } else if (byID.ContainsKey("en-" + id + "/" + type) && byID["en-" + id + "/" + type].Count > pos)
            result = byID["en-" + id + "/" + type][pos];

        // After SetVariable("count", "3"), the text "<count /> left" becomes "3 left"; a token
        // must be written exactly this way, with one space before the slash.
        foreach (var kvp in replacements)
            result = result.Replace("<" + kvp.Key + " />", kvp.Value);

        return result;
    }


    public static bool HasTranslation(string id, string type)
    {
        // Checks the current language only, without the English fallback.
        return byID.ContainsKey(currentLanguage + "-" + id + "/" + type);
    }

    public static string Get(string type, int pos = 0)
    {
        return Get("global", type, pos);
    }

    public static List<string> GetList(string type)
    {
        var list = new List<string>();
        for (var x = 0; x < Count("global", type); x++)
            list.Add(Get(type, x));
        return list;
    }

    private static Dictionary<string, string> replacements = new Dictionary<string, string>();

    public static void SetVariable(string name, string value)
    {
        if (replacements.ContainsKey(name))
            replacements[name] = value;
        else
            replacements[name] = value;
    }


    /// <summary>
    /// Counts current-language entries, falling back to English as Get does, so GetList returns
    /// the English entries when the current language has none.
    /// </summary>
    public static int Count(string id, string type)
    {
        if (byID.ContainsKey(currentLanguage + "-" + id + "/" + type))
            return byID[currentLanguage + "-" + id + "/" + type].Count;
        if (byID.ContainsKey("en-" + id + "/" + type))
            return byID["en-" + id + "/" + type].Count;
        return 0;
    }

    /// <summary>
    /// Breaks at an earlier space once the column limit is reached (at the word's own space when
    /// the line holds one longer word), and drops a space directly after an inserted newline. A
    /// '\n' in the input restarts the column count.
    /// </summary>
    public static string Wrap(string s, int cols)
    {
        if (s == null)
        {
            Debug.LogWarning("tried to wrap null");
            return null;
        }

        // Each break is inserted just before a space, and the resulting "\n " is collapsed, so the
        // newline replaces that space. This keeps wrapped the same length as s, so indices taken
        // from s stay valid in it.
        var wrapped = s;
        var cur = 0;
        // Holds the index of the last space that can take a break, or -1 when none is pending.
        var breakAt = -1;
        var lineLength = 0;
        foreach (var c in s)
        {
            if (c == ' ' || c == '\n')
            {
                if (lineLength >= cols)
                {
                    if (lineLength == cols || breakAt < 0)
                        breakAt = cur;

                    // With "aaa bbb ccc" and cols 5, the space at 7 arrives with lineLength 7. The
                    // pending space at 3 becomes a newline, lineLength drops to 3 and the space at
                    // 7 becomes pending; the final check breaks there, giving "aaa\nbbb\nccc".
                    if (breakAt > 0 && c == ' ')
                      {
                        wrapped   = wrapped.Insert(breakAt, "\n");
                        wrapped   = wrapped.Replace("\n ", "\n");
                          lineLength = cur - breakAt - 1;
                          // A break at the current space leaves no break pending; otherwise the
                          // current space becomes the next candidate.
                          breakAt = breakAt == cur ? -1 : cur;
                      }
                }
                else
                    breakAt = cur;
            }
            if (c == '\n')
            {
                lineLength = 0;
                breakAt = -1;
            }

          
            lineLength += 1;
            cur += 1;
        }

        // Handles text after the last space that runs past the limit.
        if (breakAt > 0 && lineLength >= cols)
        {
            wrapped = wrapped.Insert(breakAt, "\n");
            wrapped = wrapped.Replace("\n ", "\n");
            lineLength = cur - breakAt;
        }

        return wrapped;
    }

    private void Awake()
    {
        instance = this;
        // Set before loading, so LoadLanguage can prefer this file over the bundled asset.
        overrideFile = Application.persistentDataPath + "/strings.xml";

        if (PlayerPrefs.HasKey("language"))
        {
            currentLanguage = PlayerPrefs.GetString("language");
        }
        else
        {
            // Any other system language keeps the "en" default.
            if (Application.systemLanguage.ToString() == "Japanese")
            {
                currentLanguage = "jp";
            }
        }

        LoadLanguage(currentLanguage);
    }

    public void LoadLanguage(string language)
    {
        var xmlText = GameStrings.text;
        if (File.Exists(overrideFile))
            xmlText = File.ReadAllText(overrideFile);


        byID.Clear();

            if (byID.Count == 0)
            {
                var xmlStrings = new XmlDocument();
                // Stops the parser from fetching external DTDs or entities that the file
                // references.
                xmlStrings.XmlResolver = null;
                xmlStrings.LoadXml(xmlText);

                // GetElementsByTagName matches elements at any depth, so nested level elements are
                // read by this pass; this is why LoopNodeList skips children named level.
                LoopNodeList(xmlStrings.GetElementsByTagName("level"), language);
                LoopNodeList(xmlStrings.GetElementsByTagName("section"), language);
                LoopNodeList(xmlStrings.GetElementsByTagName("global"), language);
                LoopNodeList(xmlStrings.GetElementsByTagName("credits"), language);
                LoopNodeList(xmlStrings.GetElementsByTagName("faceamizer"), language);
                LoopNodeList(xmlStrings.GetElementsByTagName("matchup"), language);
            }
        
    }

    void LoopNodeList(XmlNodeList nodeList, string activeLanguage)
    {
        foreach (XmlNode node in nodeList)
        {
            XmlNode id = node.Attributes["id"];
            if (id == null || string.IsNullOrEmpty(id.Value))
            {
                Debug.LogError("Node has no id attribute: " + node.Name);
                // Returns rather than continues, so later nodes in the same list are not loaded,
                // while the other tag lists still are.
                return;
            }
            var idStr = node.Attributes["id"].Value;
            foreach (XmlNode child in node.ChildNodes)
            {
                // The child's element name becomes the type, and each grandchild's element name
                // becomes the language prefix of the key.
                var type = child.Name;
                if (child.Name == "level") continue;
                foreach (XmlNode grandchild in child.ChildNodes)
                {
                    if (!byID.ContainsKey(grandchild.Name + "-" + idStr + "/" + type))
                        byID[grandchild.Name + "-" + idStr + "/" + type] = new List<string>();
                    // Turns a literal backslash-n into a newline and unescapes &amp;. Any other
                    // markup in InnerXml stays as written.
                    var text = grandchild.InnerXml.Replace("\\n", "\n").Replace("&amp;", "&");
                    byID[grandchild.Name + "-" + idStr + "/" + type].Add(text);
                }
            }
        }
    }
}
