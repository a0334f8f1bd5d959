/*
 * Depth-first traversal base for the syntax tree. Each Visit overload hands the walker to its
 * children's Accept, which calls back into the overload for the child's concrete type, so an
 * override that skips the base call prunes that subtree. Leaf kinds such as comments, imports,
 * primitive types, string constants and identifiers have empty bodies. Child order differs per
 * node kind and is what subclasses that emit output or collect state will observe. Children that
 * may be absent, such as return types, base classes, declaring types, owning expressions,
 * constraints and defaults, are null-guarded before visiting.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript
{
	/// <summary>
	/// Provides a default <see cref="ITypeScriptVisitor"/> that traverses the entire syntax tree
	/// but does not perform any operations on the nodes. Derived types may override the
	/// operations for individual node types to fulfill some purpose.
	/// </summary>
	internal abstract class TypeScriptWalker : ITypeScriptVisitor
	{
		public virtual void Visit(TypeScriptDocument node)
		{
			foreach (TypeScriptStatement statement in node.Statements)
			{
				statement.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptLineComment node)
		{
		}

		public virtual void Visit(TypeScriptBlockComment node)
		{
		}

		public virtual void Visit(TypeScriptImport node)
		{
		}

		public virtual void Visit(TypeScriptTypeImport node)
		{
		}

		public virtual void Visit(TypeScriptFunctionDeclaration node)
		{
			node.ReturnType?.Accept(this);
			// TypeScriptFunctionDeclaration stores null, not an empty list, when built without
			// type parameters, so this call needs the null guard.
			node.TypeParameters?.ForEach(p => p.Accept(this));
			node.Parameters.ForEach(p => p.Accept(this));
		}

		public virtual void Visit(TypeScriptFunctionParameter node)
		{
			node.Type.Accept(this);
		}

		public virtual void Visit(TypeScriptFunctionCall node)
		{
			node.Reference.Accept(this);
			foreach (TypeScriptExpression parameter in node.Parameters)
			{
				parameter.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptPropertyDeclaration node)
		{
			node.Type.Accept(this);
		}

		public virtual void Visit(TypeScriptEnum node)
		{
			// Only the identifier is visited; enum values are plain TypeScriptEnumValue objects,
			// not nodes, so the walker never reaches them.
			node.Identifier.Accept(this);
		}

		public virtual void Visit(TypeScriptInterface node)
		{
			node.Identifier.Accept(this);

			foreach (TypeScriptTypeParameter tp in node.TypeParameters)
			{
				tp.Accept(this);
			}

			foreach (TypeScriptTypeReference tr in node.Interfaces)
			{
				tr.Accept(this);
			}

			foreach (TypeScriptMemberDeclaration member in node.Members)
			{
				member.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptTypeDeclaration node)
		{
			node.Identifier.Accept(this);

			foreach (TypeScriptTypeParameter tp in node.TypeParameters)
			{
				tp.Accept(this);
			}

			foreach (TypeScriptType type in node.Types)
			{
				type.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptClass node)
		{
			node.Identifier.Accept(this);

			foreach (TypeScriptTypeParameter tp in node.TypeParameters)
			{
				tp.Accept(this);
			}

			foreach (TypeScriptTypeReference tr in node.Interfaces)
			{
				tr.Accept(this);
			}

			foreach (TypeScriptMemberDeclaration member in node.Members)
			{
				member.Accept(this);
			}

			foreach (TypeScriptStatement statement in node.Statements)
			{
				statement.Accept(this);
			}

			// The base class is visited last, after every member and body statement; it is null
			// when the class has none.
			node.BaseClass?.Accept(this);
		}

		public virtual void Visit(TypeScriptTypeReference node)
		{
			foreach (TypeScriptType typeArgument in node.TypeArguments)
			{
				typeArgument.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptObject node)
		{
			// Keys are plain strings, so only values are walked, in the dictionary's enumeration
			// order rather than a guaranteed constructor order.
			foreach (KeyValuePair<string, TypeScriptExpression> kvp in node.Values)
			{
				kvp.Value.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptStringConstant node)
		{
		}

		public virtual void Visit(TypeScriptFunctionReference node)
		{
			node.DeclaringTypeName?.Accept(this);
		}

		public virtual void Visit(TypeScriptVoidType node)
		{
		}

		public virtual void Visit(TypeScriptAnyType node)
		{
		}

		public virtual void Visit(TypeScriptNumberType node)
		{
		}

		public virtual void Visit(TypeScriptDateType node)
		{
		}

		public virtual void Visit(TypeScriptUnknownType node)
		{
		}

		public virtual void Visit(TypeScriptBoolType node)
		{
		}

		public virtual void Visit(TypeScriptStringType node)
		{
		}

		public virtual void Visit(TypeScriptIndexedObjectType node)
		{
			node.Key.Accept(this);
			node.Value.Accept(this);
		}

		public virtual void Visit(TypeScriptArrayType node)
		{
			node.ItemType.Accept(this);
		}

		public virtual void Visit(TypeScriptNullType node)
		{
		}

		public virtual void Visit(TypeScriptUnionType node)
		{
			node.Left.Accept(this);
			node.Right.Accept(this);
		}

		public virtual void Visit(TypeScriptIntersectionType node)
		{
			node.Left.Accept(this);
			node.Right.Accept(this);
		}

		public virtual void Visit(TypeScriptStringConstantType node)
		{
		}

		public virtual void Visit(TypeScriptFunctionDefinition node)
		{
			// Body statements come before the signature, so a visitor meets a function's contents
			// before its name, parameters and return type.
			foreach (TypeScriptStatement statement in node.Statements)
			{
				statement.Accept(this);
			}
			node.Signature.Accept(this);
		}

		public virtual void Visit(TypeScriptVariableReference node)
		{
			node.OwningExpression?.Accept(this);
		}

		public virtual void Visit(TypeScriptAdditionExpression node)
		{
			node.Left.Accept(this);
			node.Right.Accept(this);
		}

		public virtual void Visit(TypeScriptNamespace node)
		{
			foreach (TypeScriptStatement statement in node.Statements)
			{
				statement.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptFunctionType node)
		{
			// Only each parameter's Type is walked, so unlike function declarations, the parameter
			// nodes never reach the TypeScriptFunctionParameter overload.
			node.Parameters.ForEach(a => a.Type.Accept(this));
			node.ReturnType.Accept(this);
		}

		public virtual void Visit(TypeScriptObjectType node)
		{
			// Entry names are strings, not nodes, so the deconstruction discards them.
			foreach ((string _, TypeScriptType type) in node.Entries)
			{
				type.Accept(this);
			}
		}

		public virtual void Visit(TypeScriptAccessorDeclaration node)
		{
			// Both types are visited even when HasGetter or HasSetter is false; with the
			// single-type constructors the same type node is visited twice.
			node.GetterType.Accept(this);
			node.SetterType.Accept(this);
		}

		public virtual void Visit(TypeScriptTypeofOperator node)
		{
			node.Type.Accept(this);
		}

		public virtual void Visit(TypeScriptTypeParameter node)
		{
			// When both are present, the constraint is visited before the default.
			node.Constraint?.Accept(this);
			node.DefaultValue?.Accept(this);
		}

		public virtual void Visit(TypeScriptIdentifier node)
		{
		}
	}
}
