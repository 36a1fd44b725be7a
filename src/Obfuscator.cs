namespace RDS
{
    /// <summary>
    /// Keeps the program's hidden strings as they are written; nothing here decodes them.
    /// </summary>
    public static class Obfuscator
    {
        public static string Reveal(string value)
        {
            return value;
        }
    }
}
