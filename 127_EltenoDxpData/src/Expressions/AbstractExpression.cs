/*
 * Declares an empty abstract expression base whose only constructor is internal, so only types in
 * the same assembly can derive from it.
 */
using System.Security.Permissions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
namespace Elteno.Dxp.Data.Expressions;

[NotPersisted]
[Serializable]
[EltenoInternal]
[ApiVersion("3.1.0")]
public abstract class AbstractExpression
{
	internal AbstractExpression()
	{
	}
}
