namespace RDS
{
    /// <summary>
    /// The signed-in Ralrevio account, as Relay.UserInfo reads it.
    /// </summary>
    public class RelayUser
    {
        public string Email;
        public string CustomerID;
        public bool CloudRostering;
    }
}
