/*
 * Parses a clock time of the form hour, separator, minute, separator, second, with an optional
 * begin or end token around it, as a step-by-step state machine. ParseExpr consumes input at the
 * current Stage, stores the number in HVal, MVal or SVal, and passes a target state number to
 * SetToken. After the seconds it hands off to milliParser. At the hour position the words "Ltc" or
 * "Utc" end the time early and set LocalTime. MatchOps offers candidate completions for the same
 * stages, and IsCompleted and callbacks are shared with the parent node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
public class TimeParser:DataParserBase
{
  /// <summary>
  /// The numeric values (Begin=0 to End=6) are the state numbers passed to SetToken and StateID.
  /// </summary>
  public enum Stage { Begin, Hour, HourSep, Minute, MinuteSep, Second, End }
  /// <summary>
  /// Without a BeginToken, parsing starts directly at Hour.
  /// </summary>
  public Stage State=Stage.Hour;
  ExpressionSetCallbackHandler _setcb=null;
  /// <summary>
  /// -1 marks a part not yet parsed; the token detach callbacks reset it to -1.
  /// </summary>
  public int HVal = -1;
  public int MVal = -1;
  public int SVal = -1;
  public bool LocalTime=true;

  public static string SepToken=":";
  public MillisecParser milliParser=new MillisecParser();

  public override String BeginToken
  { get {return base.BeginToken;}
    set 
      { State = (value==null)?Stage.Hour:Stage.Begin;
        base.BeginToken=value;
      }
  }
  public override int StateID
  { get {return (int)State;}
    set {State = (Stage) value;}
  }
  /// <summary>
  /// Falls back to the parent itself when the parent has no exit node; assignments are ignored.
  /// </summary>
  public override IExpressionNode ExitNode
  { get 
      { return ((Parent_ as DataParserBase).ExitNode==null)?
                 Parent_:(Parent_ as DataParserBase).ExitNode;
      }
    set {}
  }
  public override int ExitState
  { get {return (Parent_ as DataParserBase).ExitState;}
    set {}
  }
  public override bool CanSubParse
  { get {return false;}
  }
  public override bool SpaceTrigger
  { get {return true;}
    set {}
  }
  /// <summary>
  /// Stored locally only while there is no parent; otherwise reads and writes go to the parent.
  /// </summary>
  public override ExpressionSetCallbackHandler ExprSetCallback
  { get {return (Parent_==null)?_setcb:Parent_.ExprSetCallback;}
    set {if (Parent_==null)_setcb=value; else Parent_.ExprSetCallback=value;}
  }
  public override bool IsCompleted
  { get {return Parent_.IsCompleted;}
    set {Parent_.IsCompleted=value;}
  }

  /// <summary>
  /// Zero-padded two-digit strings "00" to "23", so a single digit like "7" never parses as a whole
  /// hour.
  /// </summary>
  IEnumerable<String> GetHours()
  { for (int i=0;i<24;i++) yield return (i<10)?"0"+i:i.ToString();
  }
  IEnumerable<String> GetMinutes()
  { for (int i=0;i<60;i++) yield return (i<10)?"0"+i:i.ToString();
  }
  IEnumerable<String> GetSeconds()
  { for (int i=0;i<60;i++) yield return (i<10)?"0"+i:i.ToString();
  }
  IEnumerable<String> TimeZones
  { get { return new String[] {"Ltc","Utc"}; }
  }
  /// <summary>
  /// Null outside the three value stages; the match and parse methods return earlier for those
  /// stages, so they never enumerate it.
  /// </summary>
  IEnumerable<String> CurrOptions
  { get { switch (State)
          { case Stage.Hour: return GetHours().Union(TimeZones);
            case Stage.Minute: return GetMinutes();
            case Stage.Second: return GetSeconds();
            default: return null;
          }
      }
  }
  int CurrVal
  { get {switch(State)
           { case Stage.Hour: return HVal;
             case Stage.Minute: return MVal;
             case Stage.Second: return SVal;
             default: return -1;
           }
        }
    // Assignments in any other stage are dropped.
    set {switch (State)
         { case Stage.Hour: HVal=value; break;
           case Stage.Minute: MVal=value; break;
           case Stage.Second: SVal=value; break;
         }
        }
  }

  /// <summary>
  /// Sorts the members, then marks tk and every member after it as orphaned; a null tk orphans all
  /// of them.
  /// </summary>
  public override void RemoveMember(TextToken tk)
  { bool ret=(tk==null);
    _members.Sort();
    foreach (TextToken mtk in _members)
     {if (!ret && mtk==tk) ret=true;
       if (ret) mtk.Orphaned=true;
     }
    _members.Remove(tk);
  }

public override IExpressionNode CreateNew()
 { TimeParser ret=new TimeParser();
   LoadParameters(ret);
   return ret;
 }

 public override void ResetState()
 { base.ResetState();
   State=(BeginToken==null)?Stage.Hour:Stage.Begin;
   StateID=(int)State;
   // After a reset milliParser is a fresh parser, ready for the seconds stage.
   milliParser=new MillisecParser();
 }

 /// <summary>
 /// Begin/End and the two separator stages are delegated to shared helpers; only the value stages
 /// are matched here.
 /// </summary>
 public override bool MatchOps(int pos, String TokenStr, out List<TextToken> Hits, out String Hints)
 { if (State==Stage.Begin || State==Stage.End)
     return MatchEdge(State==Stage.Begin,pos,TokenStr,out Hits,out Hints);
   else if (State==Stage.HourSep || State==Stage.MinuteSep)
     return MatchWord(SepToken,pos,TokenStr,out Hits,out Hints);

   Error="";
   Hints="";
   Hits=null;
   String StrToken;
   bool ended=LexicContext.IsInputEnded(TokenStr,out StrToken);
   // A finished input needs a case-insensitive exact match; otherwise it is a prefix match. For
   // example, "2" at Hour yields "20" to "23", four hits, so the result is Incomplete.
   IEnumerable<String> Options=CurrOptions.Where(s=>(ended && s.ToLower()==StrToken.ToLower())
                                                 || (!ended && s.ToLower().StartsWith(TokenStr.ToLower())));
   if (Options.Count()==0)
   {Hits=null;
     MatchState=ExprMatchState.NotMatchStop;
     return false;
   }

   Hits=new List<TextToken>();
   foreach (String s in Options)
    { TextToken tk=LexicContext.SeedToken.CreateNew();
      tk.Token_=s;
      tk.Pos=pos;
      tk.TokenType=TextToken.Kind.Value;
      tk.ExprNode=this;
      Hits.Add(tk);
    }

   // A single hit stays Incomplete while deleting, so the entry is not auto-accepted.
   if (Hits.Count>1 || (Hits.Count==1 && TextToken.EditMode==TextToken.EditModeType.Deleting))
     MatchState=ExprMatchState.Incomplete;
   else MatchState=ExprMatchState.Matched;

   return true;
  }

 public override bool ParseExpr(int pos, String InStr, TextToken NextToken, 
                               out int offset, out List<TextToken> Tokens, 
                               out int failPos)
  { Action<TextToken,TextToken> cb=delegate (TextToken tk, TextToken ntk)
                  {if (State==Stage.Begin) SetToken(tk,this,1,ntk);
                   else ExitNode.SetToken(tk,this,ExitState,ntk);
                  };

     if (State==Stage.Begin || State==Stage.End)
      return ParseEdge(State==Stage.Begin,pos,InStr,NextToken,
             out offset,out Tokens,out failPos,cb);
     else if (State==Stage.HourSep || State==Stage.MinuteSep)
     {cb=delegate (TextToken tk, TextToken ntk)
         {tk.LeftSkip=false;
          SetToken(tk,this,(State==Stage.HourSep)?3:5,ntk);
         };
      return ParseWord(SepToken,pos,InStr,NextToken,
             out offset,out Tokens,out failPos,cb);
     }

    Error="";
    offset=0;
    failPos=-1;
    Tokens=null;

    //try edges
    IEnumerable<String> edges=TimeZones.Where(s=>LexicContext.StartAt(s,pos,InStr));
    if (edges.Count()>0)
    { Tokens=new List<TextToken>();
      TextToken tk;
      tk=(Parent_.Parent_!=null)?LexicContext.SeedToken.CreateNew():new EOFTextToken();
      tk.Pos=pos;
      tk.Token_=edges.First();
      tk.TokenType=TextToken.Kind.Value;
      // Undoing the word restores LocalTime to its default and removes the token.
      tk.Attach((TextToken t)=>{LocalTime=true;
                                ExitNode.Entries.Remove(t);
                                RemoveMember(t);
                               }
                 );
      tk.InsertOpen=true;
      Tokens.Add(tk);

      offset+=edges.First().Length;
      LexicContext.SkipSpace(pos,InStr,Tokens,BlockMode,ref offset);

      LocalTime=(edges.First()=="Ltc");

      // Without an end token the time is complete here and control returns to the exit node;
      // otherwise the state moves to End (6).
      if (EndToken==null)
       { ExitNode.SetToken(tk,this,ExitState,NextToken);
         IsCompleted=true;
         if (ExprSetCallback!=null) ExprSetCallback(tk.Token_,false,Tokens);
       }
      else SetToken(tk,this,6,NextToken);

      return true;
    }

    // Keyed by length so that Last() picks the longest option found at pos.
    SortedDictionary<int,String> Candidates=new SortedDictionary<int,string>();
    foreach (String s in CurrOptions)
     {if (LexicContext.StartAt(s,pos,InStr))
        {Candidates.Add(s.Length,s);
        }
     }

   if (Candidates.Count>0)
    { KeyValuePair<int,String> first=Candidates.Last();
      Tokens=new List<TextToken>();
      TextToken tk;
      tk=LexicContext.SeedToken.CreateNew();
      tk.Pos=pos;
      tk.Token_=first.Value;
      tk.TokenType=TextToken.Kind.Op;
      tk.Attach((TextToken t)=>{CurrVal=-1; Entries.Remove(t); RemoveMember(t); });
      Tokens.Add(tk);
      offset+=first.Key;

      LexicContext.SkipSpace(pos,InStr,Tokens,ref offset);
      // For example, "07" at Hour sets HVal to 7, and SetToken then moves to HourSep (2).
      CurrVal=int.Parse(first.Value);

      switch (State)
      { case Stage.Hour: SetToken(tk,this,2,NextToken); break; 
        case Stage.Minute: tk.LeftSkip=false; SetToken(tk,this,4,NextToken); break;
        // The seconds token is passed to milliParser at its state 1, and milliParser takes over
        // the block mode and the end token.
        case Stage.Second: tk.LeftSkip=false; milliParser.Parent_=this; milliParser.BlockMode=BlockMode; 
                           milliParser.EndToken=EndToken;
                           milliParser.SetToken(tk,this,1,NextToken); break;
      }

      MatchState=ExprMatchState.SuccessMatch;
      return true;
    }

    failPos=pos;
    IEnumerable<String> singles;
    // This prefix check is case-sensitive, unlike MatchOps. Incomplete means the next token could
    // still grow into an option, but the method returns false either way.
    String nexttk=LexicContext.GetNextToken(pos,InStr,ref offset);
    singles=CurrOptions.Where(s=>s.StartsWith(nexttk));
    if (singles.Count()==0) MatchState=ExprMatchState.NotMatchStop; else MatchState=ExprMatchState.Incomplete;
    return false;
   }

 /// <summary>
 /// Both output paths throw on every call.
 /// </summary>
 public override System.Linq.Expressions.Expression Output(System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, bool translatestr, out string expr)
   { throw new Exception("One should not invoke TimeParser Output method");
   }
 public override void ToSql(CallContext cntx, IRepoSpecs rspecs,
                            SqlQueryExpr sqlexpr, SetRefTree joins, object entity,
                            bool translate, out String expr)
 { throw new Exception("One should not invoke TimeParser Output method");
 }
}
}
