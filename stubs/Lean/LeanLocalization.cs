// Stand-in for the Lean Localization asset: the phrases come from Resources/Phrases.txt, a
// "Name = Text" line each.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Localization
{
    public class LeanLocalization
    {
        static Dictionary<string, string> phrases;

        public static string GetTranslationText(string name, string fallback, bool replaceTokens)
        {
            if (phrases == null) {
                phrases = new Dictionary<string, string>();
                foreach (var line in Resources.Load<TextAsset>("Phrases").text.Split('\n')) {
                    var split = line.IndexOf(" = ");
                    if (split > 0) phrases[line.Substring(0, split)] = line.Substring(split + 3).TrimEnd('\r');
                }
            }
            return phrases.TryGetValue(name, out var text) ? text : fallback;
        }
    }
}
