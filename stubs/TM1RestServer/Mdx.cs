// Stand-in for the TM1 server's REST API: a small MDX set evaluator over the model, for the expression shapes
// the project's callers build ({...} lists, [d].[h].Members, .Children, TM1SubsetAll, TM1FilterByLevel,
// TM1DrillDownMember/DrillDownMember, Hierarchize, Filter on attributes, TM1Sort, Order, Except,
// TM1SubsetToSet), and ExecuteMDXSetExpression.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    /// <summary>
    /// An element of a hierarchy as a member of a set.
    /// </summary>
    public class MdxMember
    {
        public Dimension Dimension;
        public Hierarchy Hierarchy;
        public Element Element;

        public MdxMember(Dimension d, Hierarchy h, Element e)
        {
            Dimension = d;
            Hierarchy = h;
            Element = e;
        }

        public string UniqueName => Model.Bracket(Dimension.Name) + "." + Model.Bracket(Hierarchy.Name) + "." + Model.Bracket(Element.Name);
    }

    /// <summary>
    /// Parses an MDX expression into a tree and evaluates it as a set (or, inside Filter and Order, as a value
    /// for the current member).
    /// </summary>
    public class Mdx
    {
        private class Node
        {
            /// <summary>
            /// '{' set, '(' tuple, 'c' call, 'p' path of parts, 'i' identifier, 's' string, 'n' number, 'o' operator.
            /// </summary>
            public char Kind;
            public string Text;
            public List<Node> Args = new List<Node>();
        }

        private readonly Model _model;
        private readonly Account _user;
        private List<(char Kind, string Text)> _tokens;
        private int _pos;

        public Mdx(Model model, Account user)
        {
            _model = model;
            _user = user;
        }

        private static RestException Error(string message) => new RestException(400, "MDX: " + message);

        public List<MdxMember> Set(string expression)
        {
            _tokens = Tokenize(expression);
            _pos = 0;
            var node = Expr();
            if (_pos < _tokens.Count)
                throw Error("unexpected '" + _tokens[_pos].Text + "'");
            return EvalSet(node);
        }

        private static List<(char, string)> Tokenize(string s)
        {
            var tokens = new List<(char, string)>();
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '[' || c == '"' || c == '\'')
                {
                    char close = c == '[' ? ']' : c;
                    var text = new System.Text.StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= s.Length)
                            throw Error("unclosed " + c);
                        if (s[i] == close && i + 1 < s.Length && s[i + 1] == close)
                            text.Append(s[i++]);
                        else if (s[i] == close)
                            break;
                        else
                            text.Append(s[i]);
                    }
                    i++;
                    tokens.Add((c == '[' ? 'b' : 's', text.ToString()));
                }
                else if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                        i++;
                    tokens.Add(('n', s.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
                        i++;
                    tokens.Add(('w', s.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    string op = two == "<>" || two == "<=" || two == ">=" ? two : c.ToString();
                    tokens.Add(('p', op));
                    i += op.Length;
                }
            }
            return tokens;
        }

        private bool Next(string text)
        {
            if (_pos < _tokens.Count && _tokens[_pos].Kind != 's' && _tokens[_pos].Kind != 'b' && _tokens[_pos].Text.Equals(text, StringComparison.OrdinalIgnoreCase))
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(string text)
        {
            if (!Next(text))
                throw Error("expected '" + text + "'");
        }

        private List<Node> Items(string close)
        {
            var items = new List<Node>();
            if (Next(close))
                return items;
            do
                items.Add(Expr());
            while (Next(","));
            Expect(close);
            return items;
        }

        private Node Expr()
        {
            var left = And();
            while (Next("OR"))
                left = new Node { Kind = 'o', Text = "OR", Args = { left, And() } };
            return left;
        }

        private Node And()
        {
            var left = Not();
            while (Next("AND"))
                left = new Node { Kind = 'o', Text = "AND", Args = { left, Not() } };
            return left;
        }

        private Node Not()
        {
            if (Next("NOT"))
                return new Node { Kind = 'o', Text = "NOT", Args = { Not() } };
            var left = Primary();
            foreach (string op in new[] { "=", "<>", "<=", ">=", "<", ">" })
                if (Next(op))
                    return new Node { Kind = 'o', Text = op, Args = { left, Primary() } };
            return left;
        }

        private Node Primary()
        {
            if (_pos >= _tokens.Count)
                throw Error("unexpected end");
            var (kind, text) = _tokens[_pos];
            if (Next("{"))
                return new Node { Kind = '{', Args = Items("}") };
            if (Next("("))
                return new Node { Kind = '(', Args = Items(")") };
            if (kind == 's' || kind == 'n')
            {
                _pos++;
                return new Node { Kind = kind, Text = text };
            }
            if (Next("-"))
                return new Node { Kind = 'n', Text = "-" + _tokens[_pos++].Text };
            var path = new Node { Kind = 'p' };
            do
            {
                if (_pos >= _tokens.Count)
                    throw Error("unexpected end");
                (kind, text) = _tokens[_pos];
                if (Next("("))
                    path.Args.Add(new Node { Kind = '(', Args = Items(")") });
                else if (kind == 'b' || kind == 'w')
                {
                    _pos++;
                    path.Args.Add(kind == 'w' && Next("(") ? new Node { Kind = 'c', Text = text.ToUpperInvariant(), Args = Items(")") } : new Node { Kind = 'i', Text = text });
                }
                else
                    throw Error("unexpected '" + text + "'");
            }
            while (Next("."));
            return path.Args.Count == 1 && path.Args[0].Kind == 'c' ? path.Args[0] : path;
        }

        private static string Word(Node n) => n.Kind == 'p' && n.Args.Count == 1 ? n.Args[0].Text.ToUpperInvariant() : null;

        private static bool IsName(Node n) => n.Kind == 'i';

        private Dimension Dim(string name) => Model.Find(_model.Dimensions, name) ?? throw Error("dimension '" + name + "' not found");

        /// <summary>
        /// [d] or [d].[h] (or a set's members' hierarchy) as a hierarchy.
        /// </summary>
        private (Dimension, Hierarchy) HierarchyOf(Node n)
        {
            if (n.Kind != 'p' || !n.Args.All(IsName) || n.Args.Count > 2)
                throw Error("hierarchy expected");
            var d = Dim(n.Args[0].Text);
            var h = n.Args.Count == 1 ? d.Default : Model.Find(d.Hierarchies, n.Args[1].Text) ?? throw Error("hierarchy '" + n.Args[1].Text + "' not found");
            return (d, h);
        }

        /// <summary>
        /// [d].[e], [d].[h].[e] or [d].[parent].[e] as a member.
        /// </summary>
        private MdxMember MemberOf(List<Node> parts)
        {
            if (parts.Count < 2 || !parts.All(IsName))
                throw Error("member expected");
            var d = Dim(parts[0].Text);
            var h = parts.Count > 2 ? Model.Find(d.Hierarchies, parts[1].Text) ?? d.Default : d.Default;
            string name = parts[parts.Count - 1].Text;
            var e = h.Element(name) ?? throw Error("member '" + name + "' not found in [" + d.Name + "].[" + h.Name + "]");
            return new MdxMember(d, h, e);
        }

        private List<MdxMember> All(Dimension d, Hierarchy h) => h.Elements.Select(e => new MdxMember(d, h, e)).ToList();

        private List<MdxMember> Children(MdxMember m) => m.Hierarchy.Children(m.Element).Select(c => new MdxMember(m.Dimension, m.Hierarchy, c)).ToList();

        private static bool Same(MdxMember a, MdxMember b) => a.Hierarchy == b.Hierarchy && a.Element == b.Element;

        private List<MdxMember> EvalSet(Node n)
        {
            switch (n.Kind)
            {
                case '{':
                    return n.Args.SelectMany(EvalSet).ToList();
                case '(':
                    // A parenthesized tuple counts as a set only when it holds one member in this
                    // stub, while MDX also accepts sets of multi-member tuples such as {([a].[x],
                    // [b].[y])}.
                    if (n.Args.Count != 1)
                        throw Error("tuples of more than one member are not sets");
                    return EvalSet(n.Args[0]);
                case 'c':
                    return Call(n.Text, n.Args);
                case 'p':
                    var parts = n.Args;
                    string last = parts[parts.Count - 1].Kind == 'i' ? parts[parts.Count - 1].Text.ToUpperInvariant() : "";
                    var head = new Node { Kind = 'p', Args = parts.Take(parts.Count - 1).ToList() };
                    if (last == "MEMBERS" || last == "ALLMEMBERS")
                    {
                        var (d, h) = HierarchyOf(head);
                        return All(d, h);
                    }
                    if (last == "CHILDREN")
                        return Children(MemberOf(head.Args));
                    if (last == "PARENT")
                    {
                        var m = MemberOf(head.Args);
                        return m.Hierarchy.Parents(m.Element).Take(1).Select(p => new MdxMember(m.Dimension, m.Hierarchy, p)).ToList();
                    }
                    return new List<MdxMember> { MemberOf(parts) };
                default:
                    throw Error("a set was expected");
            }
        }

        private List<MdxMember> Call(string name, List<Node> args)
        {
            List<MdxMember> Arg(int i) => EvalSet(args[i]);
            string Flag(int i) => args.Count > i ? Word(args[i]) : null;
            switch (name)
            {
                case "TM1SUBSETALL":
                    {
                        var (d, h) = HierarchyOf(args[0]);
                        return All(d, h);
                    }
                case "HIERARCHIZE":
                    // Only the first argument is read, so a POST flag has no effect in this stub,
                    // unlike MDX, where Hierarchize(set, POST) places children before their
                    // parents.
                    return Hierarchize(Arg(0));
                case "TM1FILTERBYLEVEL":
                    {
                        var levels = args.Skip(1).Select(a => (int)Number(a)).ToList();
                        return Arg(0).Where(m => levels.Contains(m.Hierarchy.Level(m.Element))).ToList();
                    }
                case "TM1DRILLDOWNMEMBER":
                case "DRILLDOWNMEMBER":
                    {
                        var which = Word(args[1]) == "ALL" ? null : Arg(1);
                        bool recursive = args.Skip(2).Any(a => Word(a) == "RECURSIVE");
                        var result = new List<MdxMember>();
                        void Drill(MdxMember m, bool top)
                        {
                            result.Add(m);
                            if (top && (which == null || which.Any(w => Same(w, m))) || !top && recursive)
                                foreach (var c in Children(m))
                                    Drill(c, false);
                        }
                        foreach (var m in Arg(0))
                            Drill(m, true);
                        return result;
                    }
                case "FILTER":
                    return Arg(0).Where(m => Truth(Value(args[1], m))).ToList();
                case "TM1SORT":
                    {
                        var sorted = Arg(0).OrderBy(m => m.Element.Name, StringComparer.OrdinalIgnoreCase).ToList();
                        if (Flag(1) == "DESC")
                            sorted.Reverse();
                        return sorted;
                    }
                case "ORDER":
                    {
                        var set = Arg(0);
                        var keys = set.ToDictionary(m => m, m => Value(args[1], m));
                        // Every sort key here, ASC or DESC, gives one flat sort over the whole
                        // set. In MDX, ASC and DESC keep the hierarchy and sort members only among
                        // their siblings; only BASC and BDESC break it.
                        var sorted = set.OrderBy(m => keys[m], Comparer<object>.Create(Compare)).ToList();
                        if ((Flag(2) ?? "ASC").Contains("DESC"))
                            sorted.Reverse();
                        return sorted;
                    }
                case "EXCEPT":
                    {
                        var b = Arg(1);
                        return Arg(0).Where(m => !b.Any(x => Same(x, m))).ToList();
                    }
                case "TM1SUBSETTOSET":
                    {
                        var (d, h) = HierarchyOf(args[0]);
                        string which = args.Count > 2 ? Text(args[2]) : "";
                        var subset = h.Subsets.FirstOrDefault(s => Model.Same(s.Name, Text(args[1]))
                            && (s.Private ? which != "public" && Model.Same(s.Owner, _user?.Name) : which != "private"))
                            ?? throw Error("subset '" + Text(args[1]) + "' not found");
                        return !string.IsNullOrEmpty(subset.Expression) ? new Mdx(_model, _user).Set(subset.Expression)
                            : subset.Elements.Select(e => new MdxMember(d, h, h.Element(e))).Where(m => m.Element != null).ToList();
                    }
                default:
                    throw Error("function " + name + " is not supported");
            }
        }

        /// <summary>
        /// Parents before children in the hierarchy's order, members of one hierarchy kept together.
        /// </summary>
        private static List<MdxMember> Hierarchize(List<MdxMember> set)
        {
            var hierarchies = set.Select(m => m.Hierarchy).Distinct().ToList();
            var orders = hierarchies.ToDictionary(h => h, h => h.Ordered());
            return set.OrderBy(m => hierarchies.IndexOf(m.Hierarchy)).ThenBy(m => orders[m.Hierarchy].IndexOf(m.Element)).ToList();
        }

        private double Number(Node n)
        {
            if (n.Kind == 'n')
                return double.Parse(n.Text, CultureInfo.InvariantCulture);
            throw Error("number expected");
        }

        private string Text(Node n)
        {
            if (n.Kind == 's')
                return n.Text;
            throw Error("string expected");
        }

        /// <summary>
        /// The value of an expression for the current member: literals, comparisons, AND/OR/NOT,
        /// [d].[attr], [d].CurrentMember.Name / .Properties("attr"), and
        /// [}ElementAttributes_d].([d].CurrentMember, [}ElementAttributes_d].[attr]).
        /// </summary>
        private object Value(Node n, MdxMember m)
        {
            switch (n.Kind)
            {
                case 's':
                    return n.Text;
                case 'n':
                    return Number(n);
                case 'o':
                    if (n.Text == "NOT")
                        return !Truth(Value(n.Args[0], m));
                    if (n.Text == "AND")
                        return Truth(Value(n.Args[0], m)) && Truth(Value(n.Args[1], m));
                    if (n.Text == "OR")
                        return Truth(Value(n.Args[0], m)) || Truth(Value(n.Args[1], m));
                    int c = Compare(Value(n.Args[0], m), Value(n.Args[1], m));
                    return n.Text == "=" ? c == 0 : n.Text == "<>" ? c != 0 : n.Text == "<" ? c < 0 : n.Text == ">" ? c > 0 : n.Text == "<=" ? c <= 0 : c >= 0;
                case '(':
                    foreach (var item in n.Args)
                        if (item.Kind == 'p' && item.Args.Count == 2 && item.Args[0].Text.StartsWith("}ElementAttributes_", StringComparison.OrdinalIgnoreCase))
                            return Attribute(m, item.Args[1].Text);
                    throw Error("tuple value needs an }ElementAttributes_ member");
                case 'p':
                    var parts = n.Args;
                    if (parts.Count == 2 && parts[1].Kind == '(')
                        return Value(parts[1], m);
                    int current = parts.FindIndex(p => p.Kind == 'i' && p.Text.Equals("CurrentMember", StringComparison.OrdinalIgnoreCase));
                    if (current >= 0 && current == parts.Count - 1)
                        return m.Element.Name;
                    if (current >= 0)
                    {
                        var after = parts[current + 1];
                        if (after.Kind == 'c' && after.Text == "PROPERTIES")
                            return Attribute(m, Text(after.Args[0]));
                        if (after.Kind == 'i' && (after.Text.Equals("Name", StringComparison.OrdinalIgnoreCase) || after.Text.Equals("UniqueName", StringComparison.OrdinalIgnoreCase)))
                            return after.Text.Length == 4 ? m.Element.Name : m.UniqueName;
                    }
                    if (parts.Count == 2 && parts.All(IsName) && Model.Find(m.Hierarchy.Attributes, parts[1].Text) != null)
                        return Attribute(m, parts[1].Text);
                    throw Error("value expected");
                default:
                    throw Error("value expected");
            }
        }

        private object Attribute(MdxMember m, string name)
        {
            var a = Model.Find(m.Hierarchy.Attributes, name) ?? throw Error("attribute '" + name + "' not found");
            var v = m.Hierarchy.AttributeValue(m.Element, a);
            return v.Type == JTokenType.String ? (object)(string)v : (double)v;
        }

        private static bool Truth(object v) => v is bool b ? b : throw Error("condition expected");

        private static int Compare(object a, object b)
        {
            if (a is double x && b is double y)
                return x.CompareTo(y);
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }
    }

    public partial class RestServer
    {
        private JObject MemberJson(MdxMember m, int ordinal, QueryOptions o)
        {
            var h = m.Hierarchy;
            int level = h.Level(m.Element);
            var json = new JObject
            {
                ["Name"] = m.Element.Name,
                ["UniqueName"] = m.UniqueName,
                ["Type"] = m.Element.Type,
                ["Ordinal"] = ordinal,
                ["IsPlaceholder"] = false,
                ["Level"] = level,
                ["Index"] = h.Index(m.Element),
                ["Attributes"] = new JObject(h.Attributes.Select(a => new JProperty(a.Name, h.AttributeValue(m.Element, a))))
            };
            var parent = h.Parents(m.Element).FirstOrDefault();
            return Shape(o, json,
                ("Element", One(m.Element, (e, so) => ElementJson(m.Dimension, h, e, so))),
                ("Parent", One(parent, (p, so) => MemberJson(new MdxMember(m.Dimension, h, p), 0, so))),
                ("Children", Many(h.Children(m.Element), (c, so) => MemberJson(new MdxMember(m.Dimension, h, c), 0, so))),
                ("Level", One(level, (l, so) => Shape(so, new JObject { ["Number"] = l, ["Name"] = "level" + l.ToString("000") }))));
        }

        /// <summary>
        /// Body {"MDX": "set expression"}; answers the set with Cardinality and, when expanded, its Tuples, each
        /// with one member.
        /// </summary>
        [Route("POST", "ExecuteMDXSetExpression")]
        private JToken ExecuteMdxSet(Request r)
        {
            var set = new Mdx(Model, r.User).Set(Required(r, "MDX"));
            var json = new JObject { ["ID"] = Guid.NewGuid().ToString("N"), ["Cardinality"] = set.Count };
            return Shape(r.Options, json, ("Tuples", Many(set.Select((m, i) => (m, i)), (t, so) => Shape(so,
                new JObject { ["Ordinal"] = t.i }, ("Members", o => new JArray(MemberJson(t.m, t.i, o)))))));
        }
    }
}
