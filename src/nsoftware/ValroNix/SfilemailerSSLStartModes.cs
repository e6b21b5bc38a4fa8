namespace nsoftware.ValroNix {
  /// <summary>
  /// The numeric values are fixed because they pass through int casts.
  /// </summary>
  public enum SfilemailerSSLStartModes {
    sslAutomatic = 0,
    sslImplicit = 1,
    sslExplicit = 2,
    sslNone = 3
  }
}
