// Stand-in for the modelling engine (not the engine itself): the model it serves, read from the
// project file that openProject names and kept in memory, so that what a client writes is what
// later reads, iterators and other sessions on the same engine see. It runs no model.
//
// Project file: one declaration a line, words parted by blanks ("a quoted word" may hold blanks),
// '#' starts a comment; "readonly" after the first word makes the data read-only:
//   set NAME : LABEL ...                          a root set of labels
//   set NAME in SET : LABEL ...                   a subset; a subset of Integers holds integers
//   scalar TYPE NAME [in SET] = VALUE             TYPE: double, int, string or element
//   parameter TYPE NAME(SET,...) [in SET] : LABEL,...=VALUE ...
//   procedure NAME(DATA,...) = RESULT [delay MS] [message TEXT]   a run reports TEXT to the session
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace EngineStandIn
{
    /// <summary>
    /// The labels of a root set; the index of a label is its element number, "" a hole. The
    /// client takes the labels as the elements of the root, so every label is an element of it.
    /// </summary>
    internal class ElementSpace
    {
        internal string Name;
        internal SetItem Root;
        internal List<string> Labels = new List<string> { "" };
        internal int Version;

        internal int find(string label)
        {
            for (int i = 1; i < Labels.Count; i++)
            {
                if (string.Equals(Labels[i], label, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        internal int obtain(string label)
        {
            int nr = find(label);
            if (nr < 0)
            {
                Labels.Add(label);
                nr = Labels.Count - 1;
                Root.Elements.Add(nr);
                Version++;
            }
            return nr;
        }

        /// <summary>Takes an element out of the root: its label becomes a hole.</summary>
        internal void drop(int nr)
        {
            Labels[nr] = "";
            Version++;
        }
    }

    /// <summary>A named piece of data: a set, a scalar or a parameter.</summary>
    internal abstract class Item
    {
        internal string Name;
        internal bool ReadOnly;
        internal int Version;

        /// <summary>The data type code of the session protocol (9 root set ... 37 string parameter).</summary>
        internal abstract int TypeCode { get; }
    }

    internal class SetItem : Item
    {
        /// <summary>An integer's element number is its value plus this offset.</summary>
        internal const int IntegerOffset = 1073741822;

        internal SetItem Parent;
        /// <summary>The element space of the root; null for Integers and its subsets.</summary>
        internal ElementSpace Space;
        internal SortedSet<int> Elements = new SortedSet<int>();

        internal bool IsInteger
        {
            get { return Space == null; }
        }

        internal bool IsIntegersRoot
        {
            get { return IsInteger && Parent == null; }
        }

        internal override int TypeCode
        {
            get { return IsInteger ? 11 : (Parent == null ? 9 : 10); }
        }

        internal bool contains(int elnr)
        {
            return IsIntegersRoot || Elements.Contains(elnr);
        }

        /// <summary>The element number of a label, or -1 where the root does not know it.</summary>
        internal int elementOf(string label)
        {
            if (IsInteger)
            {
                int value;
                return int.TryParse(label, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value + IntegerOffset : -1;
            }
            return Space.find(label);
        }

        internal IEnumerable<SetItem> andAncestors()
        {
            for (SetItem set = this; set != null && !set.IsIntegersRoot; set = set.Parent)
            {
                yield return set;
            }
        }
    }

    /// <summary>A scalar (no domains) or a parameter over its domain sets.</summary>
    internal class DataItem : Item
    {
        internal const int Double = 1;
        internal const int Int = 2;
        internal const int Element = 3;
        internal const int String = 5;

        internal int ValueType;
        internal SetItem[] Domains;
        /// <summary>The range of element valued data.</summary>
        internal SetItem Range;
        internal SortedDictionary<int[], Cell> Values = new SortedDictionary<int[], Cell>(TupleComparer.Instance);

        internal int Dimension
        {
            get { return Domains.Length; }
        }

        internal override int TypeCode
        {
            get
            {
                int offset = ValueType == Double ? 1 : ValueType == Int ? 0 : ValueType == Element ? 2 : 3;
                return (Dimension == 0 ? 18 : 34) + offset;
            }
        }
    }

    /// <summary>One value: a double, an integer or element number, or a string.</summary>
    internal struct Cell
    {
        internal double D;
        internal int I;
        internal string S;

        internal bool isDefault
        {
            get { return D == 0.0 && I == 0 && string.IsNullOrEmpty(S); }
        }
    }

    internal sealed class TupleComparer : IComparer<int[]>
    {
        internal static readonly TupleComparer Instance = new TupleComparer();

        public int Compare(int[] a, int[] b)
        {
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i] < b[i] ? -1 : 1;
                }
            }
            return a.Length - b.Length;
        }
    }

    internal class ProcedureItem
    {
        internal string Name;
        internal Item[] Arguments;
        internal int Result;
        internal int DelayMs;
        internal string Message;
    }

    internal class Model
    {
        private static readonly Dictionary<string, Model> s_Loaded = new Dictionary<string, Model>();

        /// <summary>Taken by every call that reads or changes the model.</summary>
        internal readonly object Lock = new object();
        internal readonly Dictionary<string, Item> Items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, ProcedureItem> Procedures = new Dictionary<string, ProcedureItem>(StringComparer.OrdinalIgnoreCase);
        internal readonly SetItem Integers = new SetItem { Name = "Integers" };

        /// <summary>The model of a project file; every session of this engine on that file shares it.</summary>
        internal static Model open(string projectFile)
        {
            string path = Path.GetFullPath(projectFile);
            lock (s_Loaded)
            {
                Model model;
                if (!s_Loaded.TryGetValue(path, out model))
                {
                    model = new Model();
                    int lineNr = 0;
                    foreach (string line in File.ReadAllLines(path))
                    {
                        ++lineNr;
                        try
                        {
                            model.declare(split(line));
                        }
                        catch (Exception e) when (!(e is IOException))
                        {
                            throw new FormatException(path + ":" + lineNr + ": " + e.Message, e);
                        }
                    }
                    s_Loaded.Add(path, model);
                }
                return model;
            }
        }

        internal Item find(string name)
        {
            Item item;
            if (Items.TryGetValue(name, out item))
            {
                return item;
            }
            return string.Equals(name, Integers.Name, StringComparison.OrdinalIgnoreCase) ? Integers : null;
        }

        private SetItem set(string name)
        {
            SetItem result = find(name) as SetItem;
            if (result == null)
            {
                throw new FormatException("'" + name + "' is not a set");
            }
            return result;
        }

        /// <summary>Splits a line into words; quotes keep blanks in a word, '#' outside quotes ends the line.</summary>
        private static List<string> split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (!quoted && c == '#')
                {
                    break;
                }
                else if (!quoted && char.IsWhiteSpace(c))
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                        word = null;
                    }
                }
                else
                {
                    (word = word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        private void declare(List<string> words)
        {
            if (words.Count == 0)
            {
                return;
            }
            string kind = words[0];
            int at = 1;
            bool readOnly = at < words.Count && words[at] == "readonly";
            if (readOnly)
            {
                ++at;
            }
            switch (kind)
            {
                case "set":
                    declareSet(words, at, readOnly);
                    break;
                case "scalar":
                case "parameter":
                    declareData(words, at, readOnly, kind == "scalar");
                    break;
                case "procedure":
                    declareProcedure(words, at);
                    break;
                default:
                    throw new FormatException("unknown declaration '" + kind + "'");
            }
        }

        private void declareSet(List<string> words, int at, bool readOnly)
        {
            SetItem item = new SetItem { Name = words[at++], ReadOnly = readOnly };
            if (words[at] == "in")
            {
                item.Parent = set(words[at + 1]);
                item.Space = item.Parent.Space;
                at += 2;
            }
            else
            {
                item.Space = new ElementSpace { Name = item.Name, Root = item };
            }
            expect(words, at++, ":");
            for (; at < words.Count; at++)
            {
                int elnr = item.Parent == null ? item.Space.obtain(words[at]) : item.elementOf(words[at]);
                foreach (SetItem set in item.andAncestors())
                {
                    if (set != item && !set.contains(elnr))
                    {
                        throw new FormatException("'" + words[at] + "' is not in " + set.Name);
                    }
                }
                item.Elements.Add(elnr);
            }
            Items.Add(item.Name, item);
        }

        private void declareData(List<string> words, int at, bool readOnly, bool scalar)
        {
            DataItem item = new DataItem { ReadOnly = readOnly, ValueType = valueType(words[at++]) };
            string head = words[at++];
            List<SetItem> domains = new List<SetItem>();
            int open = head.IndexOf('(');
            if (!scalar)
            {
                foreach (string domain in head.Substring(open + 1, head.Length - open - 2).Split(','))
                {
                    domains.Add(set(domain));
                }
                head = head.Substring(0, open);
            }
            item.Name = head;
            item.Domains = domains.ToArray();
            if (at < words.Count && words[at] == "in")
            {
                item.Range = set(words[at + 1]);
                at += 2;
            }
            if (item.ValueType == DataItem.Element && item.Range == null)
            {
                throw new FormatException("element data needs a range: in SET");
            }
            expect(words, at++, scalar ? "=" : ":");
            if (scalar)
            {
                store(item, new int[0], words[at]);
            }
            for (; !scalar && at < words.Count; at++)
            {
                int eq = words[at].LastIndexOf('=');
                string[] labels = words[at].Substring(0, eq).Split(',');
                int[] tuple = new int[item.Dimension];
                for (int i = 0; i < tuple.Length; i++)
                {
                    tuple[i] = item.Domains[i].elementOf(labels[i]);
                    if (!item.Domains[i].contains(tuple[i]))
                    {
                        throw new FormatException("'" + labels[i] + "' is not in " + item.Domains[i].Name);
                    }
                }
                store(item, tuple, words[at].Substring(eq + 1));
            }
            Items.Add(item.Name, item);
        }

        private void declareProcedure(List<string> words, int at)
        {
            string head = words[at++];
            int open = head.IndexOf('(');
            ProcedureItem proc = new ProcedureItem { Name = head.Substring(0, open) };
            List<Item> args = new List<Item>();
            foreach (string arg in head.Substring(open + 1, head.Length - open - 2).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                Item item = find(arg);
                if (item == null)
                {
                    throw new FormatException("unknown argument '" + arg + "'");
                }
                args.Add(item);
            }
            proc.Arguments = args.ToArray();
            expect(words, at++, "=");
            proc.Result = int.Parse(words[at++], CultureInfo.InvariantCulture);
            if (at < words.Count && words[at] == "delay")
            {
                proc.DelayMs = int.Parse(words[at + 1], CultureInfo.InvariantCulture);
                at += 2;
            }
            if (at < words.Count)
            {
                expect(words, at, "message");
                proc.Message = words[at + 1];
            }
            Procedures.Add(proc.Name, proc);
        }

        private static void expect(List<string> words, int at, string word)
        {
            if (at >= words.Count || words[at] != word)
            {
                throw new FormatException("'" + word + "' expected");
            }
        }

        private static int valueType(string word)
        {
            switch (word)
            {
                case "double": return DataItem.Double;
                case "int": return DataItem.Int;
                case "element": return DataItem.Element;
                case "string": return DataItem.String;
                default: throw new FormatException("unknown value type '" + word + "'");
            }
        }

        private static void store(DataItem item, int[] tuple, string text)
        {
            Cell cell = new Cell();
            switch (item.ValueType)
            {
                case DataItem.Double:
                    cell.D = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case DataItem.Int:
                    cell.I = int.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case DataItem.Element:
                    cell.I = item.Range.elementOf(text);
                    if (!item.Range.contains(cell.I))
                    {
                        throw new FormatException("'" + text + "' is not in " + item.Range.Name);
                    }
                    break;
                default:
                    cell.S = text;
                    break;
            }
            if (!cell.isDefault)
            {
                item.Values[tuple] = cell;
            }
        }
    }
}
