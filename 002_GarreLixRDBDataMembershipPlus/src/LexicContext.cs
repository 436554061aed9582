/*
 * Turns filter text into an IExpressionNode tree and picks a culture from a per-thread
 * accept-language string. Static operator lists are offered per value kind, and character-level
 * scanners recognise whitespace breakers and a fixed separator set. ParseFilter drives the parse:
 * it asks the current node to parse from a position, then continues at the node of the first token
 * returned, until the text is consumed. The accept-language map and the resource cache are locked
 * on each access. SeedToken, NodeMatched and TextToken.EditMode are unguarded statics shared by
 * every thread. FilterExprRecord holds one named filter string and parses it once, on demand,
 * through ParseFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Linq.Expressions;


namespace GarreLix.RDB.Data.MembershipPlus
{   
    public static class LexicContext
    {
        /// <summary>
        /// Builds the operator lists once per process; the fourth argument is true only for
        /// "contains" among string operators and "==" among numeric ones.
        /// </summary>
        static LexicContext()
        {
            // Boolean values get only equality and inequality.
            NamedBoolOps = new SearchBoxOpEntity[]
                { new SearchBoxOpEntity("==", OperatorBase.GetInstance("==").DisplayLabel, null, false),
                    new SearchBoxOpEntity("!=", OperatorBase.GetInstance("!=").DisplayLabel, null, false) };

            NamedStringOps = new SearchBoxOpEntity[]
            { 
                new SearchBoxOpEntity("contains", OperatorBase.GetInstance("contains").DisplayLabel, null, true),
                new SearchBoxOpEntity("starts with", OperatorBase.GetInstance("starts with").DisplayLabel, null, false),
                new SearchBoxOpEntity("ends with", OperatorBase.GetInstance("ends with").DisplayLabel, null, false),
                new SearchBoxOpEntity("!contains", Resources.StringResources.OpNotContainWord, null, false),
                new SearchBoxOpEntity("!starts with", Resources.StringResources.OpNotStartWithWord, null, false),
                new SearchBoxOpEntity("!ends with", Resources.StringResources.OpNotEndWithWord, null, false),
                new SearchBoxOpEntity("==", OperatorBase.GetInstance("==").DisplayLabel, null, false),
                new SearchBoxOpEntity("!=", OperatorBase.GetInstance("!=").DisplayLabel, null, false),
                new SearchBoxOpEntity(">", OperatorBase.GetInstance(">").DisplayLabel, null, false),
                new SearchBoxOpEntity(">=", OperatorBase.GetInstance(">=").DisplayLabel, null, false),
                new SearchBoxOpEntity("<", OperatorBase.GetInstance("<").DisplayLabel, null, false),
                new SearchBoxOpEntity("<=", OperatorBase.GetInstance("<=").DisplayLabel, null, false)
            };

            // The range operators take their labels and tips from resources; the bracket pair
            // marks inclusive or exclusive ends, and a leading "!" marks the outside-of-range
            // form.
            NamedNumericOps = new SearchBoxOpEntity[]
            {
                new SearchBoxOpEntity("==", OperatorBase.GetInstance("==").DisplayLabel, null, true),
                new SearchBoxOpEntity("!=", OperatorBase.GetInstance("!=").DisplayLabel, null, false),
                new SearchBoxOpEntity(">", OperatorBase.GetInstance(">").DisplayLabel, null, false),
                new SearchBoxOpEntity(">=", OperatorBase.GetInstance(">=").DisplayLabel, null, false),
                new SearchBoxOpEntity("<", OperatorBase.GetInstance("<").DisplayLabel, null, false),
                new SearchBoxOpEntity("<=", OperatorBase.GetInstance("<=").DisplayLabel, null, false),
                new SearchBoxOpEntity("range[]", Resources.StringResources.OpRangeIIWord, Resources.StringResources.OpRangeIITip, false),
                new SearchBoxOpEntity("range[)", Resources.StringResources.OpRangeIEWord, Resources.StringResources.OpRangeIETip, false),
                new SearchBoxOpEntity("range(]", Resources.StringResources.OpRangeEIWord, Resources.StringResources.OpRangeEITip, false),
                new SearchBoxOpEntity("range()", Resources.StringResources.OpRangeEEWord, Resources.StringResources.OpRangeEETip, false),
                new SearchBoxOpEntity("!range[]", Resources.StringResources.OpOutRangeIIWord, Resources.StringResources.OpOutRangeIITip, false),
                new SearchBoxOpEntity("!range[)", Resources.StringResources.OpOutRangeIEWord, Resources.StringResources.OpOutRangeIETip, false),
                new SearchBoxOpEntity("!range(]", Resources.StringResources.OpOutRangeEIWord, Resources.StringResources.OpOutRangeEITip, false),
                new SearchBoxOpEntity("!range()", Resources.StringResources.OpOutRangeEEWord, Resources.StringResources.OpOutRangeEETip, false)
            };
        }

        /// <summary>
        /// Keyed by managed thread id and locked on itself; entries are only added or overwritten
        /// here, so a value stays until the same thread id sets a new one.
        /// </summary>
        private static Dictionary<int, string> _currentAcceptLangs = new Dictionary<int, string>();

        /// <summary>
        /// Only the first culture from GetAcceptLanguages decides the result, because the loop
        /// returns on its first pass; fc is never assigned, so an empty list yields "en". Example:
        /// "zh-tw,en;q=0.8" gives zh-Hant first, whose lower-cased name "zh-hant" maps to zh-CHT.
        /// </summary>
        public static CultureInfo GetEffective()
        {
            CultureInfo[] cs = GetAcceptLanguages();
            CultureInfo fc = null;

            foreach (CultureInfo cc in cs)
            {
                string cultureName = cc.Name.ToLower();
                CultureInfo fcc = null;

                // The name is lower-cased here, so any capitalisation of the Chinese tags lands on
                // the same legacy zh-CHS or zh-CHT culture.
                if (cultureName == "zh" || cultureName == "zh-chs" || cultureName == "zh-hans" || cultureName == "zh-cn")
                    fcc = new CultureInfo("zh-CHS");
                else if (cultureName == "zh-cht" || cultureName == "zh-hant" || cultureName == "zh-tw" || cultureName == "zh-hk" || cultureName == "zh-sg" || cultureName == "zh-mo")
                    fcc = new CultureInfo("zh-CHT");
                else if (cultureName.StartsWith("zh-"))
                    fcc = new CultureInfo("zh-CHS");
                else fcc = cc;

                return fcc;
            }

            return fc == null ? new CultureInfo("en") : fc;
        }

        /// <summary>
        /// 当前请求语言
        /// </summary>
        public static string CurrentAcceptLang
        {
            get
            {
                string ac;
                lock (_currentAcceptLangs)
                    if (_currentAcceptLangs.TryGetValue(System.Threading.Thread.CurrentThread.ManagedThreadId, out ac))
                        return ac;

                // A thread that never set a value reads an empty string, which GetAcceptLanguages
                // treats as no languages.
                return "";
            }
            set
            {
                lock (_currentAcceptLangs)
                    _currentAcceptLangs[System.Threading.Thread.CurrentThread.ManagedThreadId] = value;
            }
        }

        /// <summary>
        /// 获取当前请求中的有效语言
        /// </summary>
        public static CultureInfo[] GetAcceptLanguages()
        {
            // The string is read as an HTTP-style accept-language list; entries keep their order,
            // and quality weights are dropped later by GetCultureInfo.
            string rcs = CurrentAcceptLang;
            if (string.IsNullOrEmpty(rcs))
                return new CultureInfo[0];

            string[] ccs = rcs.Split(',');
            List<CultureInfo> rs = new List<CultureInfo>();

            foreach (string ac in ccs)
            {
                // Entries that resolve to no culture are skipped, so the array can be shorter than
                // the comma count.
                CultureInfo ci = GetCultureInfo(ac);

                if (ci != null)
                    rs.Add(ci);
            }

            return rs.ToArray();
        }

        /// <summary>
        /// Returns null when neither the tag nor its part before the first '-' can be constructed;
        /// an empty entry, such as after a trailing comma, gives the invariant culture.
        /// </summary>
        private static CultureInfo GetCultureInfo(string lan)
        {
            // Everything from the first ';' on, such as ";q=0.8", is removed before matching.
            string al = lan.IndexOf(';') == -1 ? lan.Trim() : lan.Substring(0, lan.IndexOf(';')).Trim();
            CultureInfo rs = null;

            // These comparisons are case-sensitive against lower-case names, unlike the
            // lower-casing in GetEffective.
            if (al == "zh" || al == "zh-chs" || al == "zh-hans" || al == "zh-cn")
                rs = new CultureInfo("zh-Hans");
            else if (al == "zh-cht" || al == "zh-hant" || al == "zh-tw" || al == "zh-hk" || al == "zh-sg" || al == "zh-mo")
                rs = new CultureInfo("zh-Hant");
            else if (al.StartsWith("zh-"))
                rs = new CultureInfo("zh-CHS");
            else
            {
                bool err = false;

                try
                { rs = new CultureInfo(al); }
                catch { err = true; }

                // The fallback runs only when the full tag threw; for "xx-YY" it retries with
                // "xx", and a second failure leaves rs null.
                if (err && al.IndexOf('-') != -1)
                {
                    al = al.Substring(0, al.IndexOf('-'));
                    try
                    { rs = new CultureInfo(al); }
                    catch
                    { }
                }
            }

            return rs;
        }

        private static TextToken _seedToken = new TextToken();

        /// <summary>
        /// One static token shared by all threads; assigning it replaces it for every caller.
        /// </summary>
        public static TextToken SeedToken
        {
            get
            {
                return _seedToken;
            }
            set
            {
                _seedToken = value;
            }
        }

        internal static SearchBoxOpEntity[] NamedBoolOps;

        internal static SearchBoxOpEntity[] NamedStringOps;

        internal static SearchBoxOpEntity[] NamedNumericOps;

        /// <summary>
        /// Returns null with failed false for null or empty text, and null with failed true for any
        /// parse failure, so only failed tells the two apart. root must be non-null for non-empty
        /// text, since CreateNew runs outside the try and its exceptions propagate.
        /// </summary>
        public static IExpressionNode ParseFilter(IExpressionNode root, string filterexpr, out bool failed)
        {
            failed = false;

            if (string.IsNullOrEmpty(filterexpr))
            {
                failed = false;
                return null;
            }

            // Parsing fills a fresh root from CreateNew; croot tracks the node currently consuming
            // text and starts at that root.
            IExpressionNode root1 = root.CreateNew();
            IExpressionNode croot = root1;

            List<TextToken> Tokens = null;
            int pos = 0;
            int offset = 0;
            // Leading whitespace is skipped so the loop starts on the first token.
            LexicContext.SkipSpace(pos, filterexpr, null, ref offset);
            pos += offset;

            // This sets a process-wide static and is left in block-parsing mode after the method
            // returns.
            TextToken.EditMode = TextToken.EditModeType.BlockParsing;

            failed = false;
            try
            {
                while (pos < filterexpr.Length)
                {
                    int ctx;
                    // Each call reports tokens and an offset; returning false stops the loop and
                    // marks the whole filter as failed.
                    if (!croot.ParseExpr(pos, filterexpr, null, out offset, out Tokens, out ctx))
                    {
                        failed = true;
                        break;
                    }

                    // The next position is the last token's position plus the reported offset, and
                    // parsing continues in the node that owns the first token.
                    pos = Tokens.Last().Pos + offset;
                    croot = Tokens[0].ExprNode;
                }

                // Ending anywhere but the top-level root, for example after an unclosed "(",
                // counts as failure even though all text was consumed.
                if (croot != root1)
                    failed = true;

                if (!failed)
                    return root1;
                else return null;
            }
            catch
            {
                // Any exception thrown by a node's parser is swallowed and reported as failure.
                failed = true;
                return null;
            }
        }

        public static ExprNodeMatchEventHandler NodeMatched = null;
        
        /// <summary>
        /// Raises the shared NodeMatched handler if one is set; with none it does nothing.
        /// </summary>
        public static void OnNodeMatch(IExpressionNode node)
        {
            if (NodeMatched != null)
                NodeMatched(node);
        }

        public static bool SoundNotificationOn = true;

        public static bool StartAt(string item, int pos, string Instr)
        {
            string tk;
            return StartAt(item, pos, Instr, false, out tk);
        }

        /// <summary>
        /// Returns false with MatchStr "" when pos is negative or item would run past the end of
        /// Instr.
        /// </summary>
        public static bool StartAt(string item, int pos, string Instr, bool CaseInsensitive, out string MatchStr)
        {
            MatchStr = "";

            if (pos < 0 || pos + item.Length > Instr.Length)
                return false;

            for (int i = 0; i < item.Length; i++)
            {
                if (!CaseInsensitive)
                {
                    if (Instr[i + pos] != item[i])
                        return false;
                }
                else
                {
                    if (char.ToLower(Instr[i + pos]) != char.ToLower(item[i]))
                        return false;
                }
            }

            // In case-insensitive mode MatchStr is the text as written in Instr when the exact
            // item is not found there; for item "and" in "x AND y" at pos 2 it becomes "AND".
            if (CaseInsensitive && Instr.IndexOf(item, pos, item.Length) == -1)
                MatchStr = Instr.Substring(pos, item.Length);
            else MatchStr = item;

            return true;
        }

        /// <summary>
        /// 检查是否在词汇的边界上
        /// </summary>
        public static bool IsBreaker(bool BlockMode, char c)
        {
            // Block mode counts space, tab, CR and LF; line mode counts only space and tab, so a
            // line break is not a word boundary there.
            if (BlockMode)
                return breakers.Contains(c);
            else return breakers.Where(x => !linebrks.Contains(x) && x == c).Count() == 1;
        }

        /// <summary>
        /// Line mode returns a new filtered array; block mode returns the shared array itself, so
        /// changes to the result change breakers.
        /// </summary>
        public static char[] GetBreakers(bool BlockMode)
        {
            if (BlockMode)
                return breakers;
            else return breakers.Where(x => !linebrks.Contains(x)).ToArray();
        }

        public static bool IsInputEnded(string InStr, out string TokenStr)
        {
            return IsInputEnded(InStr, null, out TokenStr);
        }

        /// <summary>
        /// Whitespace-only or empty input returns false with TokenStr set to the input unchanged.
        /// </summary>
        public static bool IsInputEnded(string InStr, string[] noneseps, out string TokenStr)
        {
            if (InStr.TrimEnd() == "")
            {
                TokenStr = InStr;
                return false;
            }

            // A trailing breaker ends the input, and TokenStr is the text with all trailing
            // breakers removed; for "abc  " it is "abc".
            bool rs = breakers.Contains(InStr[InStr.Length - 1]);
            if (rs)
                TokenStr = InStr.TrimEnd(breakers);
            else
            {
                // Separators listed in noneseps are ignored; on a match the first matching
                // separator in array order is cut off and the rest is trimmed, so "abc )" gives
                // "abc" and true.
                IEnumerable<string> eos = separators.Where(s => (noneseps == null || !noneseps.Contains(s)) && InStr.EndsWith(s));
                rs = eos.Count() > 0;
                if (rs)
                    TokenStr = InStr.Substring(0, InStr.Length - eos.First().Length).TrimEnd();
                else TokenStr = "";
            }

            return rs;
        }

        public static bool ShouldSplit(int pos, string Instr, out string first, out bool end)
        {
            return ShouldSplit(pos, Instr, null, out first, out end);
        }

        /// <summary>
        /// 检查是否是关键符号
        /// </summary>
        /// <param name="pos">当前检查位置</param>
        /// <returns>spec 符号</returns>
        public static bool ShouldSplit(int pos, string Instr, string[] noneseps, out string first, out bool end)
        {
            end = false;
            // Longer separators are tried first, so "&&" and "||" win over any one-character
            // match; ties keep array order. For "a&&b" at pos 1, first is "&&" and end is false.
            IEnumerable<string> eos = separators.OrderByDescending(s => s.Length)
                .Where(s => (noneseps == null || !noneseps.Contains(s)) && StartAt(s, pos, Instr));
            if (eos.Count() > 0)
            {
                first = eos.First();
                end = closing_seps.Contains(first);
            }
            else first = "";

            return first != "";
        }

        /// <summary>
        /// Shared mutable arrays: changing them changes tokenising for every caller.
        /// </summary>
        public static char[] breakers = new char[] { ' ', '\t', '\r', '\n' };

        public static char[] linebrks = new char[] { '\r', '\n' };

        /// <summary>
        /// A single "&amp;" or "|" is not a separator and stays part of a word.
        /// </summary>
        public static string[] separators = new string[] { "!", "(", ")", "&&", "||",
            "+", "-", "*", "/", @"\", "[", "]", "{", "}" };

        /// <summary>
        /// Only ")" sets end in ShouldSplit; "]" and "}" do not.
        /// </summary>
        public static string[] closing_seps = new string[] { ")" };

        /// <summary>
        /// Uses block mode, so line breaks are skipped too.
        /// </summary>
        public static void SkipSpace(int pos, string InStr, List<TextToken> Tokens, ref int offset)
        {
            SkipSpace(pos, InStr, Tokens, true, ref offset);
        }

        /// <summary>
        /// Advances offset past breakers starting at pos+offset; on whitespace running to the end,
        /// offset ends at InStr.Length - pos.
        /// </summary>
        public static void SkipSpace(int pos, string InStr, List<TextToken> Tokens, bool BlockMode, ref int offset)
        {
            // Nothing is skipped when pos+offset is already past the last character.
            if (pos + offset > InStr.Length - 1)
                return;

            // The end-of-string check inside the loop comes before the next index, so the read
            // never goes past the last character. Example: "  ab" from pos 0 leaves offset 2.
            for (char c = InStr[pos + offset]; breakers.Contains(c); c = InStr[pos + (++offset)])
            {
                // In line mode a CR or LF stops skipping with offset left on it.
                if ((!BlockMode && (c == '\r' || c == '\n')))
                    return;

                // Example: "ab  " from pos 2 reaches the last index at offset 1, so offset becomes
                // 2 and points just past the string.
                if (pos + offset == InStr.Length - 1)
                {
                    offset++;
                    return;
                }
            }
        }

        public static string GetNextToken(int pos, string InStr, ref int offset)
        {
            return GetNextToken(pos, InStr, InStr.Length - pos, ref offset);
        }

        /// <summary>
        /// Finds the first breaker and the first separator inside the window of count characters
        /// from pos, and returns the next token; offset is how far the caller should advance pos.
        /// </summary>
        public static string GetNextToken(int pos, string InStr, int count, ref int offset)
        {
            // Both queries sort by first index in the window; a separator also matches inside
            // longer text, so "&&" is found as a whole while a lone "&" is not.
            var nb = from b in breakers orderby InStr.IndexOf(b, pos, count) where InStr.IndexOf(b, pos, count) != -1 select InStr.IndexOf(b, pos, count);
            var nts = from s in separators orderby InStr.IndexOf(s, pos, count) where InStr.IndexOf(s, pos, count) != -1 select new { idx = InStr.IndexOf(s, pos, count), sep = s };

            // With no boundary in the window, the rest of the string from pos is returned, even
            // past the window.
            if (nb.Count() == 0 && nts.Count() == 0)
            {
                offset = InStr.Length - pos;
                return InStr.Substring(pos);
            }
            else if (nb.Count() > 0 && nts.Count() == 0)
            {
                // Example: "abc  def" from 0 returns "abc" with offset 5, so the next call starts
                // at "def".
                offset = nb.First() - pos;

                int found = 0; //Since pos should be the start of a token, only need to be concerned with Forwarding
                SkipSpace(pos + offset, InStr, null, ref found);
                offset = offset + found;

                return InStr.Substring(pos, nb.First() - pos);
            }
            else if (nb.Count() == 0 && nts.Count() > 0)
            {
                // A word in front of the separator is returned with its length as offset; the
                // separator itself only when pos stands on it.
                if (nts.First().idx > pos)
                {
                    offset = nts.First().idx - pos;
                    return InStr.Substring(pos, offset);
                }
                // The returned separator's offset includes the whitespace after it, so the next
                // token starts on non-space text.
                offset = nts.First().sep.Length;

                int found = 0; //Since pos should be the start of a token, only need to be concerned with Forwarding
                SkipSpace(pos + offset, InStr, null, ref found);
                offset = offset + found;

                return nts.First().sep;
            }
            else
            {
                // Whichever boundary comes first decides between the word before a breaker and the
                // word before the separator, or the separator when pos stands on it.
                if (nb.First() < nts.First().idx)
                {
                    offset = nb.First() - pos;

                    int found = 0; //Since pos should be the start of a token, only need to be concerned with Forwarding
                    SkipSpace(pos + offset, InStr, null, ref found);
                    offset = offset + found;

                    return InStr.Substring(pos, nb.First() - pos);
                }
                else if (nts.First().idx > pos)
                {
                    offset = nts.First().idx - pos;
                    return InStr.Substring(pos, offset);
                }
                else
                {
                    offset = nts.First().sep.Length;

                    int found = 0; //Since pos should be the start of a token, only need to be concerned with Forwarding
                    SkipSpace(pos + offset, InStr, null, ref found);
                    offset = offset + found;

                    return nts.First().sep;
                }
            }
        }

        /// <summary>
        /// Reports where the value text from pos ends: ibreak is the index of the first breaker or
        /// of a separator, and separator is set only in the second case.
        /// </summary>
        public static bool IsValueEnded(int pos, string value, out int ibreak, out string separator)
        {
            ibreak = -1;
            separator = null;
            // An empty value is not ended; a non-empty value with pos at or past its end is ended
            // with ibreak -1.
            if (value.Length == 0 || pos >= value.Length)
                return value.Length > 0;

            // Any breaker wins over separators, even one that comes later: "a+b c" from 0 gives
            // ibreak 3.
            IEnumerable<int> nb = from b in breakers orderby value.IndexOf(b, pos) where value.IndexOf(b, pos) != -1 select value.IndexOf(b, pos);
            if (nb.Count() > 0)
            {
                ibreak = nb.First();
                return true;
            }

            // A separator whose first occurrence from pos is at pos itself is not counted; "a+b"
            // from 0 gives ibreak 1 and separator "+".
            var nts = from s in separators orderby value.IndexOf(s, pos) where value.IndexOf(s, pos) > pos select new { sep = s, idx = value.IndexOf(s, pos) };
            if (nts.Count() > 0)
            {
                ibreak = nts.First().idx;
                separator = nts.First().sep;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared across threads under a lock on itself; each resource id is looked up once and the
        /// result is kept for the process lifetime.
        /// </summary>
        private static Dictionary<string, string> __tcache = new Dictionary<string, string>();

        /// <summary>
        /// Returns the StringResources property whose name is resid, else defstr, else resid
        /// itself; a null resid throws from the dictionary lookup.
        /// </summary>
        public static string TranslateResource(string resid, string defstr = null)
        {
            string str = null;

            lock (__tcache)
            {
            // The key is resid alone, so the defstr given on the first call is what every later
            // call gets.
            if (__tcache.TryGetValue(resid, out str))
                return str;

            // Resolved by reflection as a static property; a property whose value is not a string
            // caches null.
            System.Reflection.PropertyInfo pi = typeof(GarreLix.RDB.Data.MembershipPlus.Resources.StringResources).GetProperty(resid);
            if (pi != null)
                str = pi.GetValue(null, null) as string;
            else str = defstr == null ? resid : defstr;

            __tcache.Add(resid, str);
            }
            return str;
        }
    }

    /// <summary>
    /// Holds one named filter string with its parsed tree and usage data.
    /// </summary>
    public class FilterExprRecord
    {
        public string FilterExprID { get; set; }

        public string Name { get; set; }

        public string ExprString { get; set; }

        public IExpressionNode FilterExprNode { get; set; }

        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        protected bool _isDeleted = false;

        /// <summary>
        /// Starts as true and is set by Init, so a record that was never initialized reads as
        /// erroneous.
        /// </summary>
        public bool ExprError = true;

        public bool Initialized = false;
        /// <summary>
        /// Parses ExprString against root at most once; root must be non-null for a non-empty
        /// string.
        /// </summary>
        public void Init(IExpressionNode root)
        {
            if (Initialized)
                return;

            // An empty string clears the error without setting Initialized, so later calls repeat
            // only this check.
            if (ExprString == "")
            {
                ExprError = false;
                return;
            }

            // ParseFilter sets ExprError from its failed flag; a null ExprString gives a null node
            // with no error.
            FilterExprNode = LexicContext.ParseFilter(root, ExprString, out ExprError);

            // Set after a failed parse too, so a failure is not retried by later calls.
            Initialized = true;
        }

        private int _usedCount = 0;

        public int UsedCount { get { return _usedCount; } set { _usedCount = value; } }

        private DateTime _lastUsedTime = DateTime.MinValue;

        public DateTime LastUsedTime { get { return _lastUsedTime; } set { _lastUsedTime = value; } }

        /// <summary>
        /// Held weakly, so the record does not keep the tag alive; the getter returns null once it
        /// is collected.
        /// </summary>
        private WeakReference __dataTag = null;
        public object __DataTag
        {
            get { return __dataTag == null ? null : __dataTag.Target; }
            set { __dataTag = new WeakReference(value); }
        }
    }
}
