/*
 * Join kinds used internally. Unlike the public JoinType, this enum includes CrossJoin.
 */
namespace Elteno.Dxp.Data
{
	internal enum InternalJoinType
	{
		InnerJoin,
		LeftOuterJoin,
		RightOuterJoin,
		FullOuterJoin,
		CrossJoin,
		LeftSingleMatchJoin,
		RightSingleMatchJoin,
	}
}
