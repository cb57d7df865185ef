/*
 * Declares that an AST node exposes the text range it covers.
 */
namespace RentaRel.ParserFramework
{
    public interface IASTNodeBase<TASTNodeType>
    {
        TextRange TextRange { get; }
    }

    
}
