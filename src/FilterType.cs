namespace RDS
{
    /// <summary>
    /// The kind of container a Directory Objects filter names.
    /// </summary>
    public enum FilterType
    {
        OU,
        Group
    }
}
