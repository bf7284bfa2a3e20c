// Stand-in for the hidden string table that the program's strings are kept in. It decodes
// nothing and holds no text: each id reads as its own decimal text, so every hidden string is
// a distinct name (j(-1271580950) gives "-1271580950").
public static class StringTable
{
    public static string j(int id)
    {
        return id.ToString();
    }
}
