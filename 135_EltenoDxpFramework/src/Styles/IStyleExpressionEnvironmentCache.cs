/*
 * Keeps one settable style expression environment so an implementer can reuse it.
 */
namespace Elteno.Dxp.Framework.Styles
{
	internal interface IStyleExpressionEnvironmentCache
	{
		StyleExpressionEnvironment Environment { get; set; }
	}
}
