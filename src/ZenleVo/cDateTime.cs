namespace ZenleVo {
  using System;

  public static class cDateTime {
    // Whole seconds from pEarlier to pLater.
    public static long GetSecsElapsed(DateTime pLater, DateTime pEarlier) {
      return (long)(pLater - pEarlier).TotalSeconds;
    }
  }
}
