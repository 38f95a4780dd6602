namespace ZenleVo {
  using System;
  using System.Globalization;

  public static class cDBFuncs {
    // Quoted SQL literal; null and DBNull give NULL, and so does "" unless pEmptyAsNull is false.
    public static string GetSQLString(object pValue, bool pEmptyAsNull = true) {
      string xText = ToString(pValue);
      if ( pValue == null || pValue is DBNull || (xText == "" && pEmptyAsNull) ) {
        return "NULL";
      }
      return "'" + xText.Replace("'", "''") + "'";
    }

    // The text form Mono.Data.Sqlite stores for a DateTime, so SQLite compares both as text.
    public static string GetSQLTimeStamp(DateTime pValue) {
      return "'" + pValue.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
    }

    // 1 Jan 1900 when the value is no date; UTC text (event times) comes back as local time.
    public static DateTime ToDateTime(object pValue) {
      if ( pValue is DateTime ) {
        return (DateTime)pValue;
      }
      DateTime xDate;
      if ( DateTime.TryParse(ToString(pValue), CultureInfo.InvariantCulture, DateTimeStyles.None, out xDate) ) {
        return xDate;
      }
      return new DateTime(1900, 1, 1);
    }

    public static int ToInt(object pValue) {
      int xValue;
      return int.TryParse(Convert.ToString(pValue, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out xValue) ? xValue : 0;
    }

    public static string ToString(object pValue) {
      return Convert.ToString(pValue);
    }
  }
}
