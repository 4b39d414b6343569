/*
 * Declares an internal class TraceListener with no members or base type.
 */
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio.Authentication
{
	internal class TraceListener
	{
	}
}
