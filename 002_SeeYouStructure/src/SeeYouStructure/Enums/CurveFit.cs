/*
 * Declares CurveFit as an empty class with no members or behaviour.
 */
namespace SeeYouStructure
{
	public class CurveFit
	{
	}
}
