/*
 * Each class below is a parameterless operator descriptor derived from OperatorBase that supplies
 * four values: an OP key, a DisplayLabel, the accepted Alias spellings and a Format string. Almost
 * all of these are read from StringResources. The classes hold no fields. Alias is rebuilt on
 * every read by splitting a pipe-separated resource string and dropping empty pieces. The match
 * and paging operators therefore differ only in the strings they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus
{
    public class ContainsOp : OperatorBase
    {
        public override string OP { get { return "contains"; } }
        public override string DisplayLabel { get { return  StringResources.ContainsOpr; } }
        /// <summary>
        /// Splitting on '|' and dropping empty pieces turns a resource like "a||b|" into ["a","b"],
        /// and an empty resource into an empty array. A new array is built on each read, so a
        /// caller that changes the returned array does not affect later reads.
        /// </summary>
        public override string[] Alias { get 
        { 
            List<string> forms = new List<string>();
            var parts = StringResources.ContainsBrf.Split(new char[] { '|' });
            forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
            return forms.ToArray();
        } 
        }
        public override string Format { get { return StringResources.ContainsFmt; } }
    }

    public class MatchesOp : OperatorBase
    {
        /// <summary>
        /// Label, aliases and format are the same resources that UniMatchesOp uses. Only this
        /// "native-matches" key tells the two operators apart; anything resolved through an alias
        /// or the label cannot distinguish them.
        /// </summary>
        public override string OP { get { return "native-matches"; } }
        public override string DisplayLabel { get { return StringResources.MatchOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.MatchBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.MatchFmt; } }
    }

    public class InOp : OperatorBase
    {
        public override string OP { get { return "in"; } }
        public override string DisplayLabel { get { return StringResources.InOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.InBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.InFmt; } }
    }

    public class UniMatchesOp : OperatorBase
    {
        /// <summary>
        /// This key is "matches", against "native-matches" in MatchesOp; every other value is
        /// identical to that class.
        /// </summary>
        public override string OP { get { return "matches"; } }
        public override string DisplayLabel { get { return StringResources.MatchOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.MatchBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.MatchFmt; } }
    }

    public class KeywordsOp : OperatorBase
    {
        /// <summary>
        /// The key includes the opening brace, so input must carry "pattern {" as one unit for this
        /// key to apply.
        /// </summary>
        public override string OP { get { return "pattern {"; } }
        public override string DisplayLabel { get { return StringResources.KeywordsOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.KeywordsBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.KeywordsFmt; } }
    }

    public class TakeAllOp : OperatorBase
    {
        /// <summary>
        /// The key is a constant inherited from OperatorBase rather than a literal, so this OP and
        /// any code reading TakeAllOpStr see the same string. FirstBlockOp and AtPageOp follow the
        /// same scheme.
        /// </summary>
        public override string OP { get { return TakeAllOpStr; } }
        public override string DisplayLabel { get { return StringResources.TakeAllOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.TakeAllBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.TakeAllFmt; } }
   }

    public class FirstBlockOp : OperatorBase
    {
        public override string OP { get { return FirstOPStr; } }
        public override string DisplayLabel { get { return StringResources.FirstOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.FirstBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.FirstFmt; } }
    }

    public class AtPageOp : OperatorBase
    {
        public override string OP { get { return AtPageOPStr; } }
        public override string DisplayLabel { get { return StringResources.AtPageOpr; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.AtPageBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.AtPageFmt; } }
    }

    public class PageSizeOp : OperatorBase
    {
        /// <summary>
        /// Unlike the other operators, key and DisplayLabel here are the same literal instead of a
        /// StringResources entry. Aliases and format still come from resources.
        /// </summary>
        public override string OP { get { return "where size of pages is"; } }
        public override string DisplayLabel { get { return "where size of pages is"; } }
        public override string[] Alias
        {
            get
            {
                List<string> forms = new List<string>();
                var parts = StringResources.PageSizeBrf.Split(new char[] { '|' });
                forms.AddRange(parts.Where(f => !string.IsNullOrEmpty(f)));
                return forms.ToArray();
            }
        }
        public override string Format { get { return StringResources.PageSizeFmt; } }
    }
}
