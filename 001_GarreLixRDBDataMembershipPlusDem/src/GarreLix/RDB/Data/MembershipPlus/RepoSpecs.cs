namespace GarreLix.RDB.Data.MembershipPlus {
public class RepoSpecs : IRepoSpecs {

    /// <summary>
    /// Returns an empty string, as do the three other underscore-named properties below.
    /// </summary>
    public string _lq {
        get {
            return "";
        }
    }

    public string _elq {
        get {
            return "";
        }
    }

    public string _rq {
        get {
            return "";
        }
    }

    public string _erq {
        get {
            return "";
        }
    }

    /// <summary>
    /// The string comparison is ordinal and case-sensitive, so "guid" takes the else branch; dbtype
    /// is not read.
    /// </summary>
    public string _lvq(string xtype, string dbtype) {
        if (xtype == "GUID")
            return "";
        else
            return "";
    }

    public string _rvq(string xtype, string dbtype) {
        if (xtype == "GUID")
            return "";
        else
            return "";
    }

    
    public string mapSchema(string s) {
          return "";
    }   

    /// <summary>
    /// The body is empty, so val keeps the value it was passed in with.
    /// </summary>
    public void escapestring(ref string val) {
    }

    public string fulltextMatcher(string col, string pattern, bool matchPhrase) {
        return "";
    }

    /// <summary>
    /// Gives lowercase text, unlike bool.ToString(), which gives "True" or "False".
    /// </summary>
    public string booleanValue(bool bval) {
        return bval?"true":"false";
    }


}
}
