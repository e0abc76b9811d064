namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Holds the unencrypted contents of a PRISECLE.BIN file
    /// </summary>
    public class Prisecle
    {
        /// <summary>
        /// Database's location information
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Server's user information
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// User's password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Database's name
        /// </summary>
        public string Name { get; set; }
    }
}
