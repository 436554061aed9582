/*
 * Describes the operators of the query language by canonical symbol, localized aliases, display
 * label and format string, and builds them from their symbols. GetInstance switches on the exact
 * symbol to create a new concrete operator, and IsAMatch compares typed text with the symbol and
 * aliases, either exactly or as a prefix. Each shown subclass except BraceOp reads its aliases
 * from a '|'-separated resource string, dropping empty pieces and building a fresh array on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Subclasses supply the symbol, label and format; the alias and matching logic are shared
    /// here.
    /// </summary>
    public abstract class OperatorBase
    {
        /// <summary>
        /// None of these phrases is a case in GetInstance, so passing one of them there throws.
        /// </summary>
        public const string TakeAllOpStr = "take max";
        public const string FirstOPStr = "first";
        public const string AtPageOPStr = "at page";

        /// <summary>
        /// The canonical symbol is also the key GetInstance switches on, except for BraceOp, whose
        /// "(..)" has no case there.
        /// </summary>
        public abstract string OP { get; }
        public virtual string[] Alias { get { return new string[] { }; } }
        public abstract string DisplayLabel { get; }
        public abstract string Format { get; }
        /// <summary>
        /// Matching is exact and case-sensitive, and aliases are not consulted, so any text other
        /// than a listed symbol throws, even an alias. Each call returns a new instance.
        /// </summary>
        public static OperatorBase GetInstance(string op)
        {
            switch (op)
            {
                case "&&":
                    return new AndOp();
                case "||":
                    return new OrOp();
                case "!":
                    return new NotOp();
                case "==":
                    return new EqsOp();
                case "!=":
                    return new NotEqsOp();
                case ">":
                    return new GtOp();
                case ">=":
                    return new GtEqOp();
                case "<":
                    return new LtOp();
                case "<=":
                    return new LtEqOp();

                case "is null":
                    return new IsNullOp();
                case "is not null":
                    return new IsNotNullOp();

                case "starts with":
                    return new StartsWithOp();
                case "ends with":
                    return new EndsWithOp();
                case "contains":
                    return new ContainsOp();
                case "native-matches":
                    return new MatchesOp();
                case "matches":
                    return new UniMatchesOp();
                case "in":
                    return new InOp();
                default:
                    throw new Exception(string.Format(Resources.StringResources.OpTypeUnkownFmt, op));
            }
        }

        /// <summary>
        /// Finished input must equal the symbol or an alias exactly, while unfinished input only
        /// needs to be a prefix. Example: unfinished "is" matches both "is null" and "is not null",
        /// and an unfinished empty string matches every operator, since any string starts with "".
        /// </summary>
        public virtual bool IsAMatch(string tk, bool ended)
        {
            if (ended)
            {
                if (OP == tk)
                    return true;

                foreach (string a in Alias)
                    if (a == tk)
                        return true;
            }
            else
            {
                if (OP.StartsWith(tk))
                    return true;

                foreach (string a in Alias)
                    if (a.StartsWith(tk))
                        return true;
            }

            return false;
        }

        /// <summary>
        /// The localized label is what shows when an operator is printed or listed.
        /// </summary>
        public override string ToString()
        {
            return DisplayLabel;
        }
    }

    /// <summary>
    /// The aliases come from splitting a resource string on '|' with empty pieces dropped, so a
    /// value such as "x||y|" gives two aliases, x and y; the array is rebuilt on each access.
    /// </summary>
    public class AndOp : OperatorBase
    {
        public override string OP { get { return "&&"; } }
        public override string DisplayLabel { get { return Resources.StringResources.AndOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.AndBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.AndFmt; } }
    }

    /// <summary>
    /// Same alias pattern as AndOp, reading the resource for the "||" operator.
    /// </summary>
    public class OrOp : OperatorBase
    {
        public override string OP { get { return "||"; } }
        public override string DisplayLabel { get { return Resources.StringResources.OrOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.OrBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.OrFmt; } }
    }

    /// <summary>
    /// A unary operator with the same alias pattern; its Format resource controls how it is
    /// rendered.
    /// </summary>
    public class NotOp : OperatorBase
    {
        public override string OP { get { return "!"; } }
        public override string DisplayLabel { get { return Resources.StringResources.NotOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.NotBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.NotFmt; } }
    }

    /// <summary>
    /// A grouping marker that has no aliases and a literal label; GetInstance has no case for it,
    /// so it is only created directly.
    /// </summary>
    public class BraceOp : OperatorBase
    {
        public override string OP { get { return "(..)"; } }
        public override string DisplayLabel { get { return "(..)"; } }
        public override string[] Alias
        {
            get
            {
                return new string[0];
            }
        }
        public override string Format { get { return Resources.StringResources.BraceFmt; } }
    }

    /// <summary>
    /// Equality and inequality follow the shared alias pattern, each with its own resources.
    /// </summary>
    public class EqsOp : OperatorBase
    {
        public override string OP { get { return "=="; } }
        public override string DisplayLabel { get { return Resources.StringResources.EqOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.EqBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.EqFmt; } }
    }
    
    public class NotEqsOp : OperatorBase
    {
        public override string OP { get { return "!="; } }
        public override string DisplayLabel { get { return Resources.StringResources.NotEqsOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.NotEqsBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.NotEqsFmt; } }
    }

    /// <summary>
    /// Like the other comparison operators that follow, this one differs only in its symbol and
    /// resources; in ended mode "&gt;" does not match "&gt;=", but unfinished "&gt;" is a prefix of
    /// both.
    /// </summary>
    public class GtOp : OperatorBase
    {
        public override string OP { get { return ">"; } }
        public override string DisplayLabel { get { return Resources.StringResources.GtOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.GtBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.GtFmt; } }
    }

    public class GtEqOp : OperatorBase
    {
        public override string OP { get { return ">="; } }
        public override string DisplayLabel { get { return Resources.StringResources.GtEqOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.GtEqBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.GtEqFmt; } }
    }

    public class LtOp : OperatorBase
    {
        public override string OP { get { return "<"; } }
        public override string DisplayLabel { get { return Resources.StringResources.LtOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.LtBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.LtFmt; } }
    }

    public class LtEqOp : OperatorBase
    {
        public override string OP { get { return "<="; } }
        public override string DisplayLabel { get { return Resources.StringResources.LtEqOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.LtEqBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.LtEqFmt; } }
    }

    /// <summary>
    /// A symbol with several words means prefix matching can stay ambiguous for a while: unfinished
    /// "is n" still matches this and IsNotNullOp, and only "is nu" narrows it to this one.
    /// </summary>
    public class IsNullOp : OperatorBase
    {
        public override string OP { get { return "is null"; } }
        public override string DisplayLabel { get { return Resources.StringResources.IsNullOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.IsNullBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.IsNullFmt; } }
    }

    /// <summary>
    /// The finished text must be the whole phrase "is not null" or one of its aliases to count as a
    /// match.
    /// </summary>
    public class IsNotNullOp : OperatorBase
    {
        public override string OP { get { return "is not null"; } }
        public override string DisplayLabel { get { return Resources.StringResources.IsNotNullOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.IsNotNullBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();}
        }
        public override string Format { get { return Resources.StringResources.IsNotNullFmt; } }
    }

    /// <summary>
    /// Unfinished "s" matches this symbol and also any operator whose symbol or alias starts with
    /// "s".
    /// </summary>
    public class StartsWithOp : OperatorBase
    {
        public override string OP { get { return "starts with"; } }
        public override string DisplayLabel { get { return Resources.StringResources.StartsWithOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.StartsWithBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.StartsWithFmt; } }
    }

    /// <summary>
    /// The last shown operator follows the same pattern; unfinished "ends" matches only this symbol
    /// among those shown, though an alias elsewhere could also match.
    /// </summary>
    public class EndsWithOp : OperatorBase
    {
        public override string OP { get { return "ends with"; } }
        public override string DisplayLabel { get { return Resources.StringResources.EndsWithOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> alist = new List<string>();
                string[] aliasParts = Resources.StringResources.EndsWithBrf.Split('|');
                alist.AddRange(aliasParts.Where(d => !string.IsNullOrEmpty(d)));
                return alist.ToArray<string>();
            }
        }
        public override string Format { get { return Resources.StringResources.EndsWithFmt; } }
    }

}
