namespace b
{
  /// <summary>
  /// Reads a list "item,item,..." whose items may be lists in parentheses: each item comes without
  /// its enclosing parentheses.
  /// </summary>
  public class ListReader
  {
    private readonly string text;
    private int position;

    public ListReader(ref string text)
    {
      this.text = text ?? string.Empty;
    }

    /// <summary>Whether an item is left.</summary>
    public bool HasNext()
    {
      return position < text.Length;
    }

    /// <summary>The next item.</summary>
    public string Next()
    {
      int depth = 0, start = position;
      // Commas inside parentheses do not split an item: "a,(b,c),d" gives "a", "b,c" and "d".
      for (; position < text.Length && (depth > 0 || text[position] != ','); position++)
      {
        if (text[position] == '(')
          depth++;
        else if (text[position] == ')')
          depth--;
      }
      // The ++ steps over the comma. A trailing comma gives no empty item, and empty text gives no
      // items.
      string item = text.Substring(start, position++ - start);
      // Only one outer pair is removed: "((x))" gives "(x)".
      return item.Length >= 2 && item[0] == '(' && item[item.Length - 1] == ')' ? item.Substring(1, item.Length - 2) : item;
    }
  }
}
