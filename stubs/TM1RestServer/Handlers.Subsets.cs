// Stand-in for the TM1 server's REST API: public and private subsets of a hierarchy (list, entity, evaluated
// elements, create, patch, empty, save as, delete).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TM1RestServer
{
    public partial class RestServer
    {
        /// <summary>
        /// The keys of a bind in order: Dimensions('d')/Hierarchies('h')/Elements('e') gives d, h, e.
        /// </summary>
        private static List<string> BindKeys(string bind)
        {
            return Regex.Matches(bind ?? "", @"\('((?:[^']|'')*)'\)").Cast<Match>().Select(m => m.Groups[1].Value.Replace("''", "'")).ToList();
        }

        /// <summary>
        /// The subsets a request's collection holds: the public ones, or for PrivateSubsets the user's own.
        /// </summary>
        private static IEnumerable<Subset> SubsetsOf(Hierarchy h, Request r)
        {
            bool own = r.Pattern.Contains("PrivateSubsets");
            return h.Subsets.Where(s => s.Private == own && (!own || Model.Same(s.Owner, r.User.Name)));
        }

        /// <summary>
        /// A subset a view names: the public one, else the user's private one.
        /// </summary>
        private static Subset SubsetByName(Hierarchy h, string name, Account user)
        {
            return h.Subsets.Where(s => Model.Same(s.Name, name) && (!s.Private || Model.Same(s.Owner, user.Name))).OrderBy(s => s.Private).FirstOrDefault()
                ?? throw new RestException(404, "Subset '" + name + "' not found");
        }

        /// <summary>
        /// The elements of a subset: the listed ones of a static subset, the evaluated expression of a dynamic one.
        /// </summary>
        private List<MdxMember> SubsetMembers(Dimension d, Hierarchy h, Subset s, Account user)
        {
            if (!string.IsNullOrEmpty(s.Expression))
                return new Mdx(Model, user).Set(s.Expression);
            return s.Elements.Select(h.Element).Where(e => e != null).Select(e => new MdxMember(d, h, e)).ToList();
        }

        private JObject SubsetJson(Dimension d, Hierarchy h, Subset s, Account user, QueryOptions o)
        {
            var json = new JObject
            {
                ["Name"] = s.Name,
                ["UniqueName"] = "[" + d.Name + "].[" + h.Name + "].[" + s.Name + "]",
                ["Expression"] = string.IsNullOrEmpty(s.Expression) ? null : s.Expression,
                ["Alias"] = s.Alias ?? ""
            };
            return Shape(o, json,
                ("Hierarchy", One(h, (x, so) => HierarchyJson(d, x, so))),
                ("Elements", so => new JArray(SubsetMembers(d, h, s, user).Select(m => ElementJson(d, h, m.Element, so)))));
        }

        /// <summary>
        /// Applies a subset body: Alias; Expression (a non-empty one makes the subset dynamic, after checking
        /// it evaluates); Elements@odata.bind adds elements, making the subset static.
        /// </summary>
        private void ApplySubset(Hierarchy h, Subset s, JToken body, Account user)
        {
            if (body?["Alias"] != null)
                s.Alias = (string)body["Alias"] ?? "";
            if (body?["Expression"] != null)
            {
                s.Expression = (string)body["Expression"] ?? "";
                if (s.Expression.Length > 0)
                {
                    new Mdx(Model, user).Set(s.Expression);
                    s.Elements.Clear();
                }
            }
            foreach (var bind in body?["Elements@odata.bind"] ?? new JArray())
            {
                s.Expression = "";
                s.Elements.Add(h.GetElement(BindKeys((string)bind).LastOrDefault()).Name);
            }
        }

        [Route("GET", "Dimensions()/Hierarchies()/Subsets")]
        [Route("GET", "Dimensions()/Hierarchies()/PrivateSubsets")]
        private JToken GetSubsets(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var h = Model.GetHierarchy(r[0], r[1]);
            return List(r.Options, SubsetsOf(h, r).Select(s => SubsetJson(d, h, s, r.User, r.Options)));
        }

        [Route("GET", "Dimensions()/Hierarchies()/Subsets()")]
        [Route("GET", "Dimensions()/Hierarchies()/PrivateSubsets()")]
        private JToken GetSubsetEntity(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            return SubsetJson(Model.GetDimension(r[0]), h, Model.Get(SubsetsOf(h, r), r[2], "Subset"), r.User, r.Options);
        }

        [Route("GET", "Dimensions()/Hierarchies()/Subsets()/Elements")]
        private JToken GetSubsetElements(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var h = Model.GetHierarchy(r[0], r[1]);
            var members = SubsetMembers(d, h, Model.Get(SubsetsOf(h, r), r[2], "Subset"), r.User);
            return List(r.Options, members.Select(m => ElementJson(d, h, m.Element, r.Options)));
        }

        /// <summary>
        /// Body {"Name", "Alias", "Expression"} for a dynamic subset or {"Name", "Elements@odata.bind":
        /// ["Dimensions('d')/Hierarchies('h')/Elements('e')", ...]} for a static one.
        /// </summary>
        [Route("POST", "Dimensions()/Hierarchies()/Subsets")]
        [Route("POST", "Dimensions()/Hierarchies()/PrivateSubsets")]
        private JToken CreateSubset(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var h = Model.GetHierarchy(r[0], r[1]);
            string name = Required(r, "Name");
            CheckNew(SubsetsOf(h, r), name, "Subset");
            bool own = r.Pattern.EndsWith("PrivateSubsets");
            var s = new Subset { Name = name, Private = own, Owner = own ? r.User.Name : null };
            ApplySubset(h, s, r.Body, r.User);
            h.Subsets.Add(s);
            r.Status = 201;
            return SubsetJson(d, h, s, r.User, r.Options);
        }

        [Route("PATCH", "Dimensions()/Hierarchies()/Subsets()")]
        [Route("PATCH", "Dimensions()/Hierarchies()/PrivateSubsets()")]
        private JToken PatchSubset(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            ApplySubset(h, Model.Get(SubsetsOf(h, r), r[2], "Subset"), r.Body, r.User);
            return null;
        }

        /// <summary>
        /// Removes every element of the subset (and the expression of a dynamic one).
        /// </summary>
        [Route("DELETE", "Dimensions()/Hierarchies()/Subsets()/Elements/$ref")]
        [Route("DELETE", "Dimensions()/Hierarchies()/PrivateSubsets()/Elements/$ref")]
        private JToken EmptySubset(Request r)
        {
            var s = Model.Get(SubsetsOf(Model.GetHierarchy(r[0], r[1]), r), r[2], "Subset");
            s.Elements.Clear();
            s.Expression = "";
            return null;
        }

        /// <summary>
        /// Body {"Name", "MakePrivate", "MakeStatic"}: copies the subset under that name, replacing a subset
        /// of that name; MakeStatic keeps its current elements instead of its expression.
        /// </summary>
        [Route("POST", "Dimensions()/Hierarchies()/Subsets()/tm1.SaveAs")]
        [Route("POST", "Dimensions()/Hierarchies()/PrivateSubsets()/tm1.SaveAs")]
        private JToken SaveSubsetAs(Request r)
        {
            var d = Model.GetDimension(r[0]);
            var h = Model.GetHierarchy(r[0], r[1]);
            var s = Model.Get(SubsetsOf(h, r), r[2], "Subset");
            string name = Required(r, "Name");
            bool own = (bool?)r.Body["MakePrivate"] ?? false;
            var copy = new Subset { Name = name, Private = own, Owner = own ? r.User.Name : null, Alias = s.Alias, Expression = s.Expression, Elements = new List<string>(s.Elements) };
            if ((bool?)r.Body["MakeStatic"] == true)
            {
                copy.Elements = SubsetMembers(d, h, s, r.User).Select(m => m.Element.Name).ToList();
                copy.Expression = "";
            }
            h.Subsets.RemoveAll(x => Model.Same(x.Name, name) && x.Private == own && (!own || Model.Same(x.Owner, r.User.Name)));
            h.Subsets.Add(copy);
            r.Status = 201;
            return SubsetJson(d, h, copy, r.User, r.Options);
        }

        [Route("DELETE", "Dimensions()/Hierarchies()/Subsets()")]
        [Route("DELETE", "Dimensions()/Hierarchies()/PrivateSubsets()")]
        private JToken DeleteSubset(Request r)
        {
            var h = Model.GetHierarchy(r[0], r[1]);
            h.Subsets.Remove(Model.Get(SubsetsOf(h, r), r[2], "Subset"));
            return null;
        }
    }
}
