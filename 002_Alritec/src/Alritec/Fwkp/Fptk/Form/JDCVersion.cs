/*
 * Three-value marker; NULL comes first, so it is zero and the default.
 */
namespace Alritec.Fwkp.Fptk.Form
{
	public enum JDCVersion
	{
		NULL,
		New,
		Old
	}
}
