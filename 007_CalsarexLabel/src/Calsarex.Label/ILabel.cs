/*
 * Defines a contract whose implementers expose one parameterless check returning a boolean.
 */
namespace Calsarex.Label
{
    public interface ILabel
    {
    	bool CheckProperties();
    }
}
