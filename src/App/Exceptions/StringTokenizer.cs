/*
 * Splits a string into tokens separated by any character from a delimiter set, optionally
 * returning each delimiter as a one-character token, and exposes the tokens through the
 * ElementEnumerator interface. HasMoreTokens records where the next token starts in newPosition,
 * and the following NextToken reuses that position rather than skipping delimiters again.
 */
using System;

namespace App.Exceptions {

internal sealed class StringTokenizer : ElementEnumerator {

  private int currentPosition;
  private int newPosition;
  private int maxPosition;
  private string str;
  private string delimiters;
  private bool retDelims;
  private bool delimsChanged;
  /// <summary>
  /// Largest delimiter character; any character above it cannot be a delimiter, so the IndexOf
  /// lookup is skipped. With the default whitespace set it is the space character.
  /// </summary>
  private char maxDelimChar;

  private void ComputeMaxDelimiter() {
    if (delimiters == null) {
      maxDelimChar = '\0';
      return;
    }
    char c = '\0';
    for (int i = 0; i < delimiters.Length; i++) {
      char c1 = delimiters[i];
      if (c < c1) {
        c = c1;
      }
    }

    maxDelimChar = c;
  }

  internal StringTokenizer(string text, string delimiters, bool returnDelimiters) {
    currentPosition = 0;
    newPosition = -1;
    delimsChanged = false;
    if (text == null) {
      text = "";
    }
    str = text;
    maxPosition = text.Length;
    this.delimiters = delimiters;
    retDelims = returnDelimiters;
    ComputeMaxDelimiter();
  }

  internal StringTokenizer(string text, string delimiters) : this(text, delimiters, false) {
  }

  internal StringTokenizer(string text) : this(text, " \t\n\r\f", false) {
  }

  /// <summary>
  /// Does nothing when delimiters are returned, since they then form tokens themselves.
  /// </summary>
  private int SkipDelimiters(int position) {
    if (delimiters == null) {
      throw new NullReferenceException();
    }
    while (!retDelims && position < maxPosition) {
      char c = str[position];
      if (c <= maxDelimChar && delimiters.IndexOf(c) >= 0) {
        position++;
      } else {
        break;
      }
    }
    return position;
  }

  private int ScanToken(int start) {
    int position = start;
    for (; position < maxPosition; position++) {
      char c = str[position];
      if (c <= maxDelimChar && delimiters.IndexOf(c) >= 0) {
        break;
      }
    }
    // With delimiters returned, a token starting on a delimiter is just that character: text a,b
    // with a comma delimiter yields a, comma, b.
    if (retDelims && start == position) {
      char c = str[position];
      if (c <= maxDelimChar && delimiters.IndexOf(c) >= 0) {
        position++;
      }
    }
    return position;
  }

  internal bool HasMoreTokens() {
    newPosition = SkipDelimiters(currentPosition);
    return newPosition < maxPosition;
  }

  internal string NextToken() {
    if (newPosition >= 0 && !delimsChanged) {
      currentPosition = newPosition;
    } else {
      currentPosition = SkipDelimiters(currentPosition);
    }
    delimsChanged = false;
    newPosition = -1;
    // Only trailing delimiters remained, so no token exists and a plain Exception is thrown.
    if (currentPosition >= maxPosition) {
      throw new Exception();
    }
    int i = currentPosition;
    currentPosition = ScanToken(currentPosition);
    return str.Substring(i, currentPosition - i);
  }

  public override bool HasNext() {
    return HasMoreTokens();
  }

  public override object Next() {
    return NextToken();
  }
}
}
