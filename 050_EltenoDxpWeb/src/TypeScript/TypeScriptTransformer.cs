/*
 * Rebuilds a TypeScript syntax tree bottom-up through a stack that all visit methods share. Each
 * Visit method first visits a node's children, which leaves one replacement per child on the
 * stack. It then pops those replacements and pushes exactly one node for itself, either a rebuilt
 * copy or the original instance for leaf nodes. Callers run Accept with this transformer on a root
 * node and then read Result. Derived classes change the output by overriding individual Visit
 * methods, as long as each override keeps the one-push-per-visit contract and pushes a node of the
 * type its parent casts to.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript {

    /// <summary>
    /// Class for transforming TypeScript nodes.
    /// </summary>
    internal abstract class TypeScriptTransformer : ITypeScriptVisitor {

        /// <summary>
        /// Working stack shared by all visits; after a child's Accept returns, the child's
        /// replacement is on top, and the parent removes it with Pop before pushing its own node.
        /// </summary>
        protected Stack<TypeScriptNode> Stack { get; } = new Stack<TypeScriptNode>();

        /// <summary>
        /// Peeks without popping, so it is the top of the stack after the root visit; on an empty
        /// stack Stack&lt;T&gt;.Peek throws InvalidOperationException.
        /// </summary>
        public TypeScriptNode Result => Stack.Peek();

        public virtual void Visit(TypeScriptDocument node) {
            var statements = new List<TypeScriptStatement>();

            foreach (var node2 in node.Statements) {
                node2.Accept(this);
                // Popping right after each Accept keeps the statements in source order; a
                // replacement that is not a TypeScriptStatement throws InvalidCastException here.
                statements.Add((TypeScriptStatement) Stack.Pop());
            }
            Stack.Push(new TypeScriptDocument(statements));
        }

        public virtual void Visit(TypeScriptLineComment node) {
            // Leaf nodes are pushed as the same instance, so an untransformed tree shares these
            // objects with the input.
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptBlockComment node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptImport node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptTypeImport node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptFunctionDeclaration node) {
            // A missing return type stays null and is not visited.
            TypeScriptType returnType = null;
            if (node.ReturnType != null) {
                node.ReturnType.Accept(this);
                returnType = (TypeScriptType) Stack.Pop();
            }

            var parameters = new List<TypeScriptFunctionParameter>();
            foreach (var node2 in node.Parameters) {
                node2.Accept(this);
                parameters.Add((TypeScriptFunctionParameter) Stack.Pop());
            }
            // Name, type parameters, static flag and documentation are copied from the input
            // without being visited, so only the return type and parameters can be replaced.
            Stack.Push(new TypeScriptFunctionDeclaration(node.Name, parameters, returnType, node.TypeParameters, node.Static, node.Documentation));
        }

        public virtual void Visit(TypeScriptFunctionParameter node) {
            node.Type.Accept(this);
            var type = (TypeScriptType) Stack.Pop();
            // Name, optional, rest flag and documentation carry over unchanged; only the
            // parameter's type is transformed.
            Stack.Push(new TypeScriptFunctionParameter(node.Name, type, node.Optional, node.IsRest, node.Documentation));
        }

        public virtual void Visit(TypeScriptFunctionCall node) {
            node.Reference.Accept(this);
            // The rebuilt call needs a TypeScriptFunctionReference, so an override that replaces
            // the reference with another expression kind fails at this cast.
            var reference = (TypeScriptFunctionReference) Stack.Pop();

            var parameters = new List<TypeScriptExpression>();
            foreach (var node2 in node.Parameters) {
                node2.Accept(this);
                parameters.Add((TypeScriptExpression)Stack.Pop());
            }
            Stack.Push(new TypeScriptFunctionCall(reference, parameters.ToArray()));
        }

        public virtual void Visit(TypeScriptPropertyDeclaration node) {
            node.Type.Accept(this);
            // The Pop inside the argument list takes the type pushed by the Accept call just
            // above.
            Stack.Push(new TypeScriptPropertyDeclaration(node.Name, (TypeScriptType) Stack.Pop(), node.Readonly, node.Static, node.Documentation));
        }

        public virtual void Visit(TypeScriptEnum node) {
            node.Identifier.Accept(this);
            // Only the identifier is transformed; the enum values are passed through as they are.
            Stack.Push(new TypeScriptEnum((TypeScriptIdentifier) Stack.Pop(), node.Values, node.Export, node.Documentation));
        }

        public virtual void Visit(TypeScriptInterface node) {
            // Parts are visited and popped one group at a time (identifier, type parameters,
            // interfaces, members), so each list keeps its input order.
            node.Identifier.Accept(this);
            var identifier = (TypeScriptIdentifier) Stack.Pop();

            var typeParameters = new List<TypeScriptTypeParameter>();
            foreach (var node2 in node.TypeParameters) {
                node2.Accept(this);
                typeParameters.Add((TypeScriptTypeParameter) Stack.Pop());
            }

            var interfaces = new List<TypeScriptTypeReference>();
            foreach (var node2 in node.Interfaces) {
                node2.Accept(this);
                interfaces.Add((TypeScriptTypeReference) Stack.Pop());
            }

            var members = new List<TypeScriptMemberDeclaration>();
            foreach (var node2 in node.Members) {
                node2.Accept(this);
                members.Add((TypeScriptMemberDeclaration) Stack.Pop());
            }

            Stack.Push(new TypeScriptInterface(identifier, typeParameters, interfaces, members, node.Export, node.Documentation));
        }

        /// <summary>
        /// Not virtual, so a derived transformer cannot override this member through the
        /// ITypeScriptVisitor dispatch.
        /// </summary>
        public void Visit(TypeScriptTypeDeclaration node) {
            node.Identifier.Accept(this);
            var identifier = (TypeScriptIdentifier) Stack.Pop();

            var typeParameters = new List<TypeScriptTypeParameter>();
            foreach (var node2 in node.TypeParameters) {
                node2.Accept(this);
                typeParameters.Add((TypeScriptTypeParameter) Stack.Pop());
            }

            var types = new List<TypeScriptType>();
            foreach (var node2 in node.Types) {
                node2.Accept(this);
                types.Add((TypeScriptType) Stack.Pop());
            }

            // The rebuilt declaration gets the identifier, the type parameters, the transformed
            // types and the export flag.
            Stack.Push(new TypeScriptTypeDeclaration(identifier, typeParameters, types, node.Export));
        }

        public virtual void Visit(TypeScriptClass node) {
            // Order of visits: identifier, type parameters, interfaces, members, statements, then
            // base class; each group is fully popped before the next starts.
            node.Identifier.Accept(this);
            var identifier = (TypeScriptIdentifier) Stack.Pop();

            var typeParameters = new List<TypeScriptTypeParameter>();
            foreach (var node2 in node.TypeParameters) {
                node2.Accept(this);
                typeParameters.Add((TypeScriptTypeParameter)Stack.Pop());
            }

            var interfaces = new List<TypeScriptTypeReference>();
            foreach (var node2 in node.Interfaces) {
                node2.Accept(this);
                interfaces.Add((TypeScriptTypeReference)Stack.Pop());
            }

            var members = new List<TypeScriptMemberDeclaration>();
            foreach (var node2 in node.Members) {
                node2.Accept(this);
                members.Add((TypeScriptMemberDeclaration)Stack.Pop());
            }

            var statements = new List<TypeScriptStatement>();
            foreach (var node2 in node.Statements) {
                node2.Accept(this);
                statements.Add((TypeScriptStatement)Stack.Pop());
            }

            TypeScriptTypeReference baseClass = null;
            // A class without a base class keeps null and skips the visit.
            if (node.BaseClass != null) {
                node.BaseClass.Accept(this);
                baseClass = (TypeScriptTypeReference) Stack.Pop();
            }

            Stack.Push(new TypeScriptClass(identifier, typeParameters, baseClass, interfaces, members, statements, node.Export, node.Documentation, @abstract: node.Abstract));
        }

        public virtual void Visit(TypeScriptTypeReference node) {
            node.Identifier.Accept(this);
            var identifier = (TypeScriptIdentifier) Stack.Pop();

            var typeArguments = new List<TypeScriptType>();
            foreach (var node2 in node.TypeArguments) {
                node2.Accept(this);
                typeArguments.Add((TypeScriptType) Stack.Pop());
            }
            Stack.Push(new TypeScriptTypeReference(identifier, typeArguments));
        }

        public virtual void Visit(TypeScriptObject node) {
            // Object keys are kept as strings; only the value expressions are transformed, in
            // entry order.
            var entries = new List<(string, TypeScriptExpression)>();
            foreach (var entry in node.Values) {
                entry.Value.Accept(this);
                entries.Add((entry.Key, (TypeScriptExpression) Stack.Pop()));
            }
            Stack.Push(new TypeScriptObject(entries.ToArray()));
        }

        public virtual void Visit(TypeScriptStringConstant node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptStringConstantType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptFunctionReference node) {
            TypeScriptTypeReference declaringType = null;
            // The declaring type is optional; the function name is copied unchanged.
            if (node.DeclaringTypeName != null) {
                node.DeclaringTypeName.Accept(this);
                declaringType = (TypeScriptTypeReference) Stack.Pop();
            }
            Stack.Push(new TypeScriptFunctionReference(declaringType, node.FunctionName));
        }

        public virtual void Visit(TypeScriptVoidType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptAnyType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptNumberType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptDateType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptUnknownType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptBoolType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptStringType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptIndexedObjectType node) {
            // Value is visited first and Key second, so the first Pop returns the key and the
            // second returns the value. Because C# evaluates arguments left to right, the key
            // becomes the first constructor argument and the value the second.
            node.Value.Accept(this);
            node.Key.Accept(this);
            Stack.Push(new TypeScriptIndexedObjectType((TypeScriptType) Stack.Pop(), (TypeScriptType) Stack.Pop()));
        }

        public virtual void Visit(TypeScriptArrayType node) {
            node.ItemType.Accept(this);
            Stack.Push(new TypeScriptArrayType((TypeScriptType) Stack.Pop()));
        }

        public virtual void Visit(TypeScriptNullType node) {
            Stack.Push(node);
        }

        public virtual void Visit(TypeScriptUnionType node) {
            // Visiting Right before Left puts Left on top. For A | B, the stack ends as [B, A];
            // the first Pop yields A and the second yields B, so the operator rebuilds A | B in
            // the original order.
            node.Right.Accept(this);
            node.Left.Accept(this);
            Stack.Push((TypeScriptType) Stack.Pop() | (TypeScriptType) Stack.Pop());
        }

        public virtual void Visit(TypeScriptIntersectionType node) {
            // Same reversed push as the union: Left is popped first, so A & B stays A & B.
            node.Right.Accept(this);
            node.Left.Accept(this);
            Stack.Push((TypeScriptType) Stack.Pop() & (TypeScriptType) Stack.Pop());
        }

        public virtual void Visit(TypeScriptFunctionDefinition node) {
            // Body statements are popped as they are produced; only the signature is left on the
            // stack when the constructor call pops it.
            var bodyStatements = new List<TypeScriptStatement>();
            foreach(var statement in node.Statements) {
                statement.Accept(this);
                bodyStatements.Add((TypeScriptStatement)Stack.Pop());
            }
            node.Signature.Accept(this);
            // The signature's replacement must still be a TypeScriptFunctionDeclaration, or this
            // cast throws.
            Stack.Push(new TypeScriptFunctionDefinition((TypeScriptFunctionDeclaration) Stack.Pop(), bodyStatements));
        }

        public virtual void Visit(TypeScriptVariableReference node) {
            TypeScriptExpression owner = null;
            // A reference without an owning expression keeps a null owner; the name itself is
            // never transformed.
            if (node.OwningExpression != null) {
                node.OwningExpression.Accept(this);
                owner = (TypeScriptExpression) Stack.Pop();
            }
            Stack.Push(new TypeScriptVariableReference(owner, node.Name));
        }

        public virtual void Visit(TypeScriptAdditionExpression node) {
            // The operands are pushed in reverse, as for the union, so the first Pop returns Left
            // and Left + Right keeps its operand order.
            node.Right.Accept(this);
            node.Left.Accept(this);
            Stack.Push(new TypeScriptAdditionExpression((TypeScriptExpression) Stack.Pop(), (TypeScriptExpression) Stack.Pop()));
        }

        public virtual void Visit(TypeScriptNamespace node) {
            var statements = new List<TypeScriptStatement>();
            foreach (var statement in node.Statements) {
                statement.Accept(this);
                statements.Add((TypeScriptStatement) Stack.Pop());
            }
            Stack.Push(new TypeScriptNamespace(node.Name, statements));
        }

        public virtual void Visit(TypeScriptFunctionType node) {
            var parameters = new List<TypeScriptFunctionParameter>();
            foreach (var parameter in node.Parameters) {
                // Each parameter's type is visited directly and the parameter is rebuilt here.
                // Visit(TypeScriptFunctionParameter) does not run for function-type parameters, so
                // an override of it has no effect on these.
                parameter.Type.Accept(this);
                parameters.Add(new TypeScriptFunctionParameter(parameter.Name, (TypeScriptType) Stack.Pop(), parameter.Optional, parameter.IsRest, parameter.Documentation));
            }
            node.ReturnType.Accept(this);
            // Any node type needs a return type here, because it is visited without a null check.
            Stack.Push(new TypeScriptFunctionType(parameters.ToArray(), (TypeScriptType) Stack.Pop()));
        }

        /// <summary>
        /// Not virtual, like the type declaration visit; entry names are kept and only the entry
        /// types are transformed.
        /// </summary>
        public void Visit(TypeScriptObjectType node) {
            var entries = new List<(string, TypeScriptType)>();
            foreach (var entry in node.Entries) {
                entry.Item2.Accept(this);
                entries.Add((entry.Item1, (TypeScriptType) Stack.Pop()));
            }
            Stack.Push(new TypeScriptObjectType(entries.ToArray()));
        }

        public virtual void Visit(TypeScriptAccessorDeclaration node) {
            // The setter type is visited before the getter type, so the first Pop returns the
            // getter type and the second returns the setter type. Both are visited without null
            // checks, even when HasGetter or HasSetter is false.
            node.SetterType.Accept(this);
            node.GetterType.Accept(this);
            Stack.Push(new TypeScriptAccessorDeclaration(node.Name, node.HasGetter, node.HasSetter, (TypeScriptType) Stack.Pop(), (TypeScriptType) Stack.Pop(), node.Static, node.Documentation));
        }

        public virtual void Visit(TypeScriptTypeofOperator node) {
            node.Type.Accept(this);
            // The operand's replacement must be a TypeScriptTypeReference, or this cast throws.
            Stack.Push(new TypeScriptTypeofOperator((TypeScriptTypeReference) Stack.Pop()));
        }

        public virtual void Visit(TypeScriptTypeParameter node) {
            // The constraint and default start as the input values and are replaced only when
            // present, so a missing one stays null. The identifier is passed through without being
            // visited.
            var constraint = node.Constraint;
            var defaultValue = node.DefaultValue;
            if (constraint != null) {
                constraint.Accept(this);
                constraint = (TypeScriptType) Stack.Pop();
            }

            if (defaultValue != null) {
                defaultValue.Accept(this);
                defaultValue = (TypeScriptType) Stack.Pop();
            }

            Stack.Push(new TypeScriptTypeParameter(node.Identifier, constraint, defaultValue));
        }

        public virtual void Visit(TypeScriptIdentifier node) {
            // A new identifier instance is created even when nothing changes, so identifiers in
            // the output never share objects with the input.
            Stack.Push(new TypeScriptIdentifier(node.Namespace, node.Name));
        }
    }
}
