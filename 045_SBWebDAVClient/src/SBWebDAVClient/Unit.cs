/*
 * Inherits all static constants and helpers of __Global, adding nothing.
 */
using SBWebDAVClient;
using SBUtils;

namespace SBWebDAVClient
{
	public class Unit : __Global
	{
	}
}
