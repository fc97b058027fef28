namespace Script.Licensing.Cryptlex
{
    /// <summary>
    /// A licensed product as the licence client knows it: its product data and product id.
    /// </summary>
    public class Product
    {
        public string Data { get; }
        public string Id { get; }

        public Product(string data, string id)
        {
            Data = data;
            Id = id;
        }
    }
}
