// Stand-in for UnityEngine.Windows.Speech.GrammarRecognizer (the Unity engine is not here): a recogniser
// for an SRGS grammar file (XML form: rules of words, <item> with repeat="0-1", <one-of>, <ruleref> and
// <tag> assignments such as out.command = "plan";). A phrase is recognised when its words match the root
// rule; the tags met on the way give its semantic meanings, in the order they are first set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.Windows.Speech
{
    /// <summary>
    /// Recognises typed text instead of audio. On first use it loads the grammar file and indexes
    /// its rules by id, then Match and MatchNode walk the root rule lazily, yielding every word
    /// position a sequence of nodes can reach. The first path that ends exactly at the last word
    /// wins, and its tags become one value per key, with a later value replacing an earlier one.
    /// </summary>
    public sealed class GrammarRecognizer : PhraseRecognizer
    {
        private XElement m_root;
        private Dictionary<string, XElement> m_rules;

        public GrammarRecognizer(string grammarFilePath) { GrammarFilePath = grammarFilePath; }

        public string GrammarFilePath { get; }

        protected override PhraseRecognizedEventArgs? Recognize(string spokenText)
        {
            if (m_rules == null)
            {
                XElement grammar = XDocument.Load(GrammarFilePath).Root;
                m_rules = grammar.Elements().Where(e => e.Name.LocalName == "rule").ToDictionary(r => (string)r.Attribute("id"));
                m_root = m_rules[(string)grammar.Attribute("root")];
            }
            string[] words = Words(spokenText);
            foreach (var (end, tags) in Match(m_root.Nodes(), words, 0, new List<(string, string)>()))
            {
                if (end != words.Length) continue;
                var meanings = new List<SemanticMeaning>();
                foreach (var (key, value) in tags)
                {
                    int index = meanings.FindIndex(m => m.key == key);
                    var meaning = new SemanticMeaning { key = key, values = new[] { value } };
                    if (index >= 0) meanings[index] = meaning; else meanings.Add(meaning);
                }
                // Confidence is always High in this stub, while Unity passes on the level the
                // speech engine reports.
                return new PhraseRecognizedEventArgs { confidence = ConfidenceLevel.High, text = spokenText, semanticMeanings = meanings.ToArray() };
            }
            return null;
        }

        private static string[] Words(string text) =>
            text.ToLowerInvariant().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Every way the nodes, in sequence, match the words from a position: where they end, with the tags met.</summary>
        private IEnumerable<(int end, List<(string, string)> tags)> Match(IEnumerable<XNode> nodes, string[] words, int position, List<(string, string)> tags)
        {
            XNode first = nodes.FirstOrDefault();
            if (first == null)
            {
                yield return (position, tags);
                yield break;
            }
            IEnumerable<XNode> rest = nodes.Skip(1);
            foreach (var (end, withFirst) in MatchNode(first, words, position, tags))
                foreach (var result in Match(rest, words, end, withFirst))
                    yield return result;
        }

        private IEnumerable<(int end, List<(string, string)> tags)> MatchNode(XNode node, string[] words, int position, List<(string, string)> tags)
        {
            if (node is XText text)
            {
                string[] expected = Words(text.Value);
                if (position + expected.Length <= words.Length && expected.SequenceEqual(words.Skip(position).Take(expected.Length)))
                    yield return (position + expected.Length, tags);
                yield break;
            }
            if (node is not XElement element) yield break;
            switch (element.Name.LocalName)
            {
                case "item":
                    // Only repeat="0-1" is read here; any other repeat value is ignored, so the
                    // item must match exactly once, whereas SRGS also allows counts such as "1-".
                    if ((string)element.Attribute("repeat") == "0-1") yield return (position, tags);
                    foreach (var result in Match(element.Nodes(), words, position, tags)) yield return result;
                    break;
                case "one-of":
                    foreach (XElement item in element.Elements())
                        foreach (var result in MatchNode(item, words, position, tags)) yield return result;
                    break;
                case "ruleref":
                    foreach (var result in Match(m_rules[((string)element.Attribute("uri")).TrimStart('#')].Nodes(), words, position, tags))
                        yield return result;
                    break;
                case "tag":
                    var withTag = new List<(string, string)>(tags);
                    foreach (Match assignment in Regex.Matches(element.Value, @"out\.(\w+)\s*=\s*""([^""]*)"""))
                        withTag.Add((assignment.Groups[1].Value, assignment.Groups[2].Value));
                    yield return (position, withTag);
                    break;
            }
        }
    }
}
