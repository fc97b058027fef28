// Stand-in for the feature flag a LexActivator licence carries (the licence client is not here): the stand-in never hands one out.
namespace Cryptlex
{
    public class ProductVersionFeatureFlag
    {
        public bool Enabled { get; }
    }
}
