// Stand-in for Nova.Length (Nova UI library, not here): one layout length; a float converts to it.
namespace Nova
{
    public struct Length
    {
        public float Value;

        public static implicit operator Length(float value) => new Length { Value = value };
    }
}
