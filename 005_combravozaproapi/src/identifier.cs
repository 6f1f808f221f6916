/*
 * Declares an identifier-kind enum and an interface that exposes that kind.
 */
namespace com.bravoza.pro.api
{
    public enum IdentifierType
    {
        Parameter = 0,
        StringParameter = 1
    }

    public interface Identifier
    {
        IdentifierType IdentifierType { get; }
    }
}
