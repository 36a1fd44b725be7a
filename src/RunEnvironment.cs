namespace RDS
{
    /// <summary>
    /// The Ralrevio service environment chosen with the /env switch.
    /// </summary>
    public enum RunEnvironment
    {
        Development,
        Staging,
        Production
    }
}
