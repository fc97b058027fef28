namespace Script.Licensing.Cryptlex
{
    public static class Constants
    {
        /// <summary>
        /// The product whose licence opens encrypted projects. Its product data and id are not in
        /// the tree, so it names no product and no licence can be activated for it.
        /// </summary>
        public static readonly Product CryptoProject = new Product(string.Empty, string.Empty);
    }
}
