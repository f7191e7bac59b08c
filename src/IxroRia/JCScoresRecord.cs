/*
 * Holds one online score entry: the constructor gives it a new braced identifier and empty text
 * fields, the Score setter records when the score changed, and SetRecord copies another entry into
 * this one.
 */
using System;


namespace IxroRia {

  /// <summary>
  /// Data Class for a single Score record in an online table
  /// </summary>
  public class JCScoresRecord : IxroRia.WebGameFrame.WGFScoresOnlineRecord {

    /// <summary>
    /// Default Constructor
    /// </summary>
    public JCScoresRecord() {
      this.PUID = "{" + JCh.NewGuid().ToString().ToUpper() + "}";
      this.mScore = 0;
      xtra1 = "";
      xtra2 = "";
      xtra3 = "";
      xtra4 = "";
      xtra5 = "";
      this.SessionGUID = "";
      this.LastUpdate = "";
    }
    override public String ToString() {
      return JCh.Serialize(this);
    }

    public long Score {
      get {
        return mScore;
      }
      set {
        mScore = value;
        // Each score change restamps the local time in the culture-dependent "G" format.
        this.LastUpdate = DateTime.Now.ToString("G");
      }
    }

    /// <summary>
    /// Set ScoresRecord
    /// </summary>
    /// <param name="pRecord">Incoming value</param>
    public bool SetRecord(JCScoresRecord pRecord) {
      // Writes mScore directly rather than through Score, so the copied LastUpdate is kept instead
      // of restamped; a null pRecord throws.
      this.mScore = pRecord.Score;
      this.PlayerName = pRecord.PlayerName;
      this.LastUpdate = pRecord.LastUpdate;
      this.PUID = pRecord.PUID;
      this.SessionGUID = pRecord.SessionGUID;
      this.xtra1 = pRecord.xtra1;
      this.xtra2 = pRecord.xtra2;
      this.xtra3 = pRecord.xtra3;
      this.xtra4 = pRecord.xtra4;
      this.xtra5 = pRecord.xtra5;
      return true;
    }
  }
}
