/*
 * Turns a TypeScript syntax tree into source text by visiting each node and appending to one
 * StringBuilder, with four-space indentation added only at the start of a line. Format creates a
 * formatter, lets the root node accept it and returns the text. Node visitors recurse through
 * Accept, and every write goes through Append, which tracks whether the next write starts a line.
 * Two stacks shared by all visits steer the output: the syntax scope records which kind of
 * construct is being written, which decides for instance whether a function gets the function
 * keyword or how an identifier is shortened, and the namespace scope lists enclosing namespaces
 * and their type names so qualified names can drop the parts already in scope. The Purpose chosen
 * at construction switches between full implementations and declaration output, where function
 * bodies become semicolons and top-level unexported classes and namespaces gain declare.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;
using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.TypeScript
{
    /// <summary>
    /// Holds mutable output state that is never cleared, so an instance formats a single tree;
    /// visiting a second tree would append to the first result.
    /// </summary>
    internal sealed class TypeScriptFormatter : ITypeScriptVisitor
    {
        /// <summary>
        /// Definition ends function definitions after their signature with a semicolon and puts
        /// declare before top-level namespaces and unexported classes; Implementation writes
        /// function bodies.
        /// </summary>
        public enum Purpose { Implementation, Definition }
        
        private readonly StringBuilder builder = new StringBuilder();
        /// <summary>
        /// Each entry is a namespace name, which may be null and then counts as one empty part,
        /// plus the names of types declared there; the top of the stack is the innermost scope, and
        /// an empty stack means top level.
        /// </summary>
        private readonly Stack<(string namespaceName, IEnumerable<string> types)> currentNamespaceScope = new();
        /// <summary>
        /// Records the kinds of construct being written, such as class, parameter or return type;
        /// visitors open a kind with Scope and keep it until the returned object is disposed by
        /// their using statement.
        /// </summary>
        private readonly TypeScriptSyntaxScope currentSyntaxScope = new();
        
        private int indentDepth;
        /// <summary>
        /// True when the last write ended with a newline, so the next write is indented first; it
        /// starts false, which does no harm because the depth is zero at the start.
        /// </summary>
        private bool isBeginLine;
        private Purpose purpose;

        public string Result => builder.ToString();

        public TypeScriptFormatter(Purpose purpose)
        {
            this.purpose = purpose;
        }

        private void AppendDocumentation(string? documentation, bool forceMultiline = false)
        {
            if (documentation == null)
                return;
            var lines = documentation.Split('\n').Select(l => l.Trim()).ToArray();
            if (lines.Length > 1 | forceMultiline)
            {
                AppendLine("/**");
                foreach (var l in lines)
                    Append(" * ").AppendLine(l);
                AppendLine(" */");
            }
            else
                Append("/** ").Append(lines[0]).AppendLine(" */");
        }
        private void AppendInnerDocumentation(string documentation)
        {
            var lines = documentation.Split('\n').Select(l => l.Trim()).ToArray();
            foreach (var l in lines)
                Append(" * ").AppendLine(l);
        }

        /// <summary>
        /// Uses a fresh formatter for each call, so output from an earlier tree never mixes in.
        /// </summary>
        public static string Format(TypeScriptNode node, Purpose purpose = Purpose.Implementation)
        {
            var formatter = new TypeScriptFormatter(purpose);
            node.Accept(formatter);
            return formatter.Result;
        }

        public void Visit(TypeScriptDocument node)
        {
            for (var i = 0; i < node.Statements.Count; i++)
            {
                var statement = node.Statements[i];
                statement.Accept(this);
                // Expression statements get their semicolon here because the expression visitors
                // write none.
                if (statement is TypeScriptExpression)
                    Append(';');
                // Consecutive line comments, or consecutive imports, stay on adjacent lines; every
                // other statement gets an extra newline. Those two visitors already end their
                // line, so elsewhere the extra newline leaves a blank line after line-ending
                // statements and simply ends the line for statements that stop mid-line.
                var nextStatement = i == node.Statements.Count - 1 ? null : node.Statements[i + 1];
                var singleLine = statement.GetType() == nextStatement?.GetType() && statement is TypeScriptLineComment or TypeScriptImport;
                if (!singleLine)
                    AppendLine();
            }
        }
        public void Visit(TypeScriptLineComment node) => AppendLine("// " + node.Text);
        public void Visit(TypeScriptBlockComment node) => AppendLine("/* " + node.Text + " */");

        public void Visit(TypeScriptImport node) => AppendLine("import { " + string.Join(", ", node.Imports) + " } from \"" + node.Source + "\";");

        public void Visit(TypeScriptFunctionDeclaration node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.FunctionDeclaration);
            if (node.Documentation != null)
            {
                AppendLine("/**").AppendInnerDocumentation(node.Documentation);
                foreach (var p in node.Parameters)
                {
                    if (!string.IsNullOrEmpty(p.Documentation))
                        AppendInnerDocumentation("@param " + p.Name + " - " + p.Documentation);
                }
                AppendLine(" */");
            }

            if (node.Static)
                Append("static ");
            // function keyword may be omitted in class method declarations
            if (currentSyntaxScope.All(scope => scope is not (TypeScriptSyntaxType.Class or TypeScriptSyntaxType.Interface)))
                Append("function ");
            Append(node.Name);
            if (node.TypeParameters != null)
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.TypeParameter);
                Append('<').AppendAll(node.TypeParameters, ", ", "").Append('>');
            }
            Append('(');
            var sep = string.Empty;
            foreach (var p in node.Parameters)
            {
                // Parameter is not one of the declaring kinds checked by the identifier visitor,
                // so type names inside a parameter get the ambiguity check.
                using var scope2 = currentSyntaxScope.Scope(TypeScriptSyntaxType.Parameter);
                Append(sep);
                p.Accept(this);
                sep = ", ";
            }
            Append(')');
            if (node.ReturnType != null)
            {
                using var scope2 = currentSyntaxScope.Scope(TypeScriptSyntaxType.ReturnType);
                Append(": ");
                node.ReturnType.Accept(this);
            }
        }

        public void Visit(TypeScriptFunctionParameter node)
        {
            // Rest and optional markers appear only when set, so an optional parameter count of
            // type number becomes count?: number.
            Append(node.IsRest ? "..." : string.Empty).Append(node.Name).Append(node.Optional ? "?" : string.Empty).Append(": ");
            node.Type.Accept(this);
        }

        public void Visit(TypeScriptFunctionCall node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.FunctionCall);
            node.Reference.Accept(this);
            Append('(');
            // Arguments are separated by commas and get no suffix, after the reference written
            // under the FunctionCall scope.
            AppendAll(node.Parameters, ", ", "");
            Append(')');
        }

        public void Visit(TypeScriptPropertyDeclaration node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.PropertyDeclaration);
            AppendDocumentation(node.Documentation);
            if (node.Static)
                Append("static ");
            if (node.Readonly)
                Append("readonly ");
            Append(node.Name).Append(": ");
            node.Type.Accept(this);
        }

        public void Visit(TypeScriptEnum node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.Enum);
            AppendDocumentation(node.Documentation);
            if (node.Export)
                Append("export ");
            Append("enum ").Append(node.Identifier.Name).AppendLine(" {");
            using (IndentScope())
            {
                var first = true;
                foreach (var enumValue in node.Values)
                {
                    if (!first)
                        AppendLine();
                    AppendDocumentation(enumValue.Documentation);
                    // Each member is written as Name = value, with the value text produced by
                    // JsonSerializer.Serialize; members after the first start with a newline, so
                    // each sits on its own line below its own documentation.
                    Append(enumValue.Name).Append(" = ").Append(JsonSerializer.Serialize(enumValue.Value)).Append(',');
                    first = false;
                }
            }
            // The last member ends without a newline, so AppendLine finishes it before the closing
            // brace.
            AppendLine().AppendLine("}");
        }

        /// <summary>
        /// Supplies the declared names of classes, enums and interfaces for the namespace scope;
        /// other nodes map to null, which never matches a looked-up name because name.Equals(null)
        /// is false.
        /// </summary>
        private string? GetName(TypeScriptNode node) => node switch
        {
            TypeScriptClass clazz => clazz.Identifier.Name,
            TypeScriptEnum @enum => @enum.Identifier.Name,
            TypeScriptInterface @interface => @interface.Identifier.Name,
            _ => null
        };

        public void Visit(TypeScriptInterface node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.Interface);
            // Interface and class documentation always uses the multi-line block form.
            AppendDocumentation(node.Documentation, true);
            if (node.Export)
                Append("export ");
            Append("interface ");
            // The interface's own namespace and the names GetName finds among its members are
            // pushed only while the identifier is written, so the name is shortened against its
            // own namespace without the ambiguity check, because Interface is the current syntax
            // scope.
            using (NameScope(node.Identifier.Namespace, node.Members.Select(GetName)))
                node.Identifier.Accept(this);
            if (node.IsGeneric)
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.TypeParameter);
                Append("<").AppendAll(node.TypeParameters, ", ", "").Append(">");
            }
            if (node.Interfaces.Any())
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.Extends);
                Append(" extends ").AppendAll(node.Interfaces, ", ", "");
            }
            AppendLine(" {");
            using (IndentScope())
            {
                // Members are joined by newlines and each gets a semicolon; the last one is left
                // open, so AppendLine ends it before the closing brace.
                AppendAll(node.Members, Environment.NewLine, ";");
            }
            AppendLine().AppendLine("}");
        }

        public void Visit(TypeScriptTypeDeclaration node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.TypeDeclaration);
            if (node.Export)
                Append("export ");
            Append("type ");
            // Pushing the alias's own namespace lets its name be written relative to it; the empty
            // list adds no names for the ambiguity check.
            using (NameScope(node.Identifier.Namespace, Array.Empty<string>()))
                node.Identifier.Accept(this);
            if (node.TypeParameters.Any())
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.TypeParameter);
                Append("<").AppendAll(node.TypeParameters, ", ", "").Append(">");
            }
            // Types are joined into a union such as A | B; with no types the output is a bare type
            // Name followed by a semicolon.
            if (node.Types.Any())
                Append(" = ").AppendAll(node.Types, " | ", "");
            AppendLine(";");
        }

        public void Visit(TypeScriptClass node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.Class);
            AppendDocumentation(node.Documentation, true);
            // An exported class never gets declare; an unexported one gets it only in Definition
            // mode when no namespace scope is open.
            if (node.Export)
                Append("export ");
            else
                DeclareIfTopLevelDefinition();
            if (node.Abstract)
                Append("abstract ");
            Append("class ");
            using (NameScope(node.Identifier.Namespace, Array.Empty<string>()))
                node.Identifier.Accept(this);
            if (node.IsGeneric)
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.TypeParameter);
                Append("<").AppendAll(node.TypeParameters, ", ", "").Append(">");
            }
            if (node.BaseClass != null)
            {
                Append(" extends ");
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.Extends);
                node.BaseClass.Accept(this);
            }
            if (node.Interfaces.Any())
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.Implements);
                Append(" implements ").AppendAll(node.Interfaces, ", ", "");
            }
            AppendLine(" {");
            using (IndentScope())
            {
                // Members come first, each with a semicolon, then statements separated by
                // newlines, with expression statements given their semicolon here.
                AppendAll(node.Members, Environment.NewLine, ";");
                var separator = string.Empty;
                foreach (var statement in node.Statements)
                {
                    Append(separator);
                    separator = Environment.NewLine;
                    statement.Accept(this);
                    if (statement is TypeScriptExpression)
                        Append(";");
                }
            }
            AppendLine("}");
        }

        /// <summary>
        /// Writes the name and, for generic references, the type arguments inside a GenericArgument
        /// scope, so Box with argument number becomes Box&lt;number&gt;.
        /// </summary>
        public void Visit(TypeScriptTypeReference node)
        {
            node.Identifier.Accept(this);
            if (node.IsGeneric)
            {
                using var _ = currentSyntaxScope.Scope(TypeScriptSyntaxType.GenericArgument);
                Append('<').AppendAll(node.TypeArguments, ", ", "").Append('>');
            }
        }
        public void Visit(TypeScriptObject node)
        {
            Append('{');
            var sep = string.Empty;
            foreach (var kv in node.Values)
            {
                Append(sep);
                sep = ", ";
                // A value that is a plain variable reference named like its key uses shorthand:
                // key a with reference a gives {a}. Key b with reference a writes b as a string
                // constant, then a colon and a. A reference with an owner always gets the full
                // form.
                if (kv.Value is not TypeScriptVariableReference valueReference || valueReference.Name != kv.Key || valueReference.OwningExpression != null)
                {
                    Visit(new TypeScriptStringConstant(kv.Key));
                    Append(": ");
                }
                kv.Value.Accept(this);
            }
            Append('}');
        }
        public void Visit(TypeScriptStringConstant node) => Append(JsonSerializer.Serialize(node.Value));
        public void Visit(TypeScriptStringConstantType node) => Append(JsonSerializer.Serialize(node.Value));
        /// <summary>
        /// Prefixes the declaring type name and a dot when one is set.
        /// </summary>
        public void Visit(TypeScriptFunctionReference node)
        {
            if (node.DeclaringTypeName != null)
            {
                node.DeclaringTypeName.Accept(this);
                Append('.');
            }
            Append(node.FunctionName);
        }
        public void Visit(TypeScriptVoidType node) => Append("void");
        public void Visit(TypeScriptAnyType node) => Append("any");
        public void Visit(TypeScriptNumberType node) => Append("number");
        public void Visit(TypeScriptDateType node) => Append("Date");
        public void Visit(TypeScriptUnknownType node) => Append("unknown");
        public void Visit(TypeScriptBoolType node) => Append("boolean");
        public void Visit(TypeScriptStringType node) => Append("string");
        public void Visit(TypeScriptIndexedObjectType node)
        {
            Append("{ [key: ");
            node.Key.Accept(this);
            Append("]: ");
            node.Value.Accept(this);
            Append(" }");
        }
        public void Visit(TypeScriptArrayType node)
        {
            node.ItemType.Accept(this);
            Append("[]");
        }
        public void Visit(TypeScriptNullType node) => Append("null");
        /// <summary>
        /// Both operands are parenthesised so nesting keeps its grouping; an array of a union
        /// prints as (A | B)[] rather than A | B[].
        /// </summary>
        public void Visit(TypeScriptUnionType node)
        {
            Append('(');
            node.Left.Accept(this);
            Append(" | ");
            node.Right.Accept(this);
            Append(')');
        }
        public void Visit(TypeScriptIntersectionType node)
        {
            Append('(');
            node.Left.Accept(this);
            Append(" & ");
            node.Right.Accept(this);
            Append(')');
        }
        public void Visit(TypeScriptFunctionDefinition node)
        {
            node.Signature.Accept(this);
            // In Definition mode only the signature is written, ended with a semicolon, and the
            // statements are skipped.
            if (purpose == Purpose.Definition)
            {
                AppendLine(";");
                return;
            }
            AppendLine(" {");
            using (IndentScope())
            {
                // Every statement gets a semicolon and its own line, whatever its kind.
                foreach (var statement in node.Statements)
                {
                    statement.Accept(this);
                    Append(';');
                    AppendLine();
                }
            }
            AppendLine("}");
        }

        public void Visit(TypeScriptVariableReference node)
        {
            if (node.OwningExpression != null)
            {
                // An owner that is itself a variable reference chains as a.b; any other owner is
                // wrapped in parentheses, so an owning call f() yields (f()).name.
                var owningIsReference = node.OwningExpression is TypeScriptVariableReference;
                if (!owningIsReference)
                    Append("(");
                node.OwningExpression.Accept(this);
                if (!owningIsReference)
                    Append(")");
                Append(".");
            }
            Append(node.Name);
        }

        public void Visit(TypeScriptAdditionExpression node)
        {
            // Additions are always parenthesised and have no spaces, so a + (b + c) prints as
            // (a+(b+c)).
            Append("(");
            node.Left.Accept(this);
            Append("+");
            node.Right.Accept(this);
            Append(")");
        }

        public void Visit(TypeScriptNamespace node)
        {
            // This is checked before this namespace's scope is pushed, so only an outermost
            // namespace gets declare in Definition mode; its name is shortened against enclosing
            // namespaces without the ambiguity check.
            DeclareIfTopLevelDefinition();
            Append("namespace ").Append(GetMinimalQualifiedName(node.Name, false));
            AppendLine(" {");
            // Syntax scope, name scope and indentation open together and close in reverse order
            // after the body; the name scope lists the class, enum and interface names among the
            // statements.
            using (currentSyntaxScope.Scope(TypeScriptSyntaxType.Namespace))
            using (NameScope(node.Name, node.Statements.Select(GetName)))
            using (IndentScope())
            {
                for (var i = 0; i < node.Statements.Count; ++i)
                {
                    node.Statements[i].Accept(this);
                    // A newline goes only between statements, so statements that already end their
                    // own line are followed by a blank line.
                    if (i != node.Statements.Count - 1)
                        AppendLine();
                }
            }
            AppendLine("}");
        }

        public void Visit(TypeScriptTypeImport node) => AppendLine("import type { " + string.Join(", ", node.Imports) + " } from \"" + node.Source + "\";");

        public void Visit(TypeScriptFunctionType node)
        {
            Append("(");
            var sep = string.Empty;
            foreach (var p in node.Parameters)
            {
                Append(sep);
                if (p.Documentation != null)
                    Append("/**").Append(p.Documentation).Append("*/ ");
                Append(p.Name).Append(": ");
                p.Type.Accept(this);
                sep = ", ";
            }
            Append(") => ");
            node.ReturnType.Accept(this);
        }

        public void Visit(TypeScriptObjectType node)
        {
            // Entries go on indented lines ending in a comma; the closing brace gets no newline,
            // so the caller can continue the line, for example with a member semicolon.
            AppendLine("{");
            using (IndentScope())
            {
                foreach (var (name, type) in node.Entries)
                {
                    Append(name).Append(": ");
                    type.Accept(this);
                    AppendLine(",");
                }
            }
            Append("}");
        }

        public void Visit(TypeScriptAccessorDeclaration node)
        {
            using var scope = currentSyntaxScope.Scope(TypeScriptSyntaxType.AccessorDeclaration);
            FormatAccessor(node);
        }

        public void Visit(TypeScriptTypeofOperator node)
        {
            Append("typeof ");
            node.Type.Accept(this);
        }
        public void Visit(TypeScriptTypeParameter node)
        {
            Append(node.Identifier);
            if (node.Constraint != null)
            {
                Append(" extends ");
                node.Constraint.Accept(this);
            }
            if (node.DefaultValue != null)
            {
                Append(" = ");
                node.DefaultValue.Accept(this);
            }
        }

        public void Visit(TypeScriptIdentifier node)
        {
            // Declaring constructs (namespace, interface, class, enum) shorten names without the
            // ambiguity check; under any other current scope, such as a parameter or return type,
            // a shortened name that matches a name listed in the namespace scope keeps one more
            // qualifier.
            var insideNamespace = new[] { TypeScriptSyntaxType.Namespace, TypeScriptSyntaxType.Interface, TypeScriptSyntaxType.Class, TypeScriptSyntaxType.Enum }.Contains(currentSyntaxScope.Current());
            Append(GetMinimalQualifiedName(node.QualifiedName, !insideNamespace));
        }

        private void FormatAccessor(TypeScriptAccessorDeclaration signature)
        {
            void WriteDeclaration(string type, TypeScriptType? parameterType, TypeScriptType? returnType)
            {
                if (signature.Static)
                    Append("static ");
                Append(type + " " + signature.Name + "(");
                if (parameterType != null)
                {
                    Append("value: ");
                    parameterType.Accept(this);
                }
                Append(")");
                if (returnType != null)
                {
                    Append(": ");
                    returnType.Accept(this);
                }
            }
            // Documentation is written once for both accessors. With both present, the getter is
            // ended with a semicolon and newline so the setter starts its own line, as get name():
            // T then set name(value: T); the last declaration is left open for the caller.
            AppendDocumentation(signature.Documentation);
            if (signature.HasGetter)
            {
                WriteDeclaration("get", null, signature.GetterType);
                if (signature.HasSetter)
                    AppendLine(";");
            }
            if (signature.HasSetter)
            {
                WriteDeclaration("set", signature.SetterType, null);
            }
        }

        private void DeclareIfTopLevelDefinition()
        {
            if (purpose == Purpose.Definition && IsTopLevel())
                Append("declare ");
        }

        /// <summary>
        /// Top level means no namespace scope is pushed; interface, type alias and class
        /// identifiers push one while they are written, so IsTopLevel is false for them.
        /// </summary>
        private bool IsTopLevel() => !currentNamespaceScope.Any();

        /// <summary>
        /// At top level the full name is returned. Otherwise the enclosing namespaces, outermost
        /// first, are split into parts and shared leading parts are dropped: inside App.Models,
        /// App.Models.User becomes User and App.Views.Page becomes Views.Page. With
        /// extendWhenAmbiguous set, a last part listed in the scopes checked by
        /// NamespaceContainsName gets one dropped part back.
        /// </summary>
        private string GetMinimalQualifiedName(string qualifiedName, bool extendWhenAmbiguous)
        {
            if (IsTopLevel())
                return qualifiedName;
            var qnParts = qualifiedName.Split('.');
            var currentNamespaceParts = currentNamespaceScope.Reverse().SelectMany(n => (n.namespaceName ?? string.Empty).Split('.')).ToArray();
            var qnOmitCount = GetQualifiedNameOmitCount(qnParts, currentNamespaceParts);
            if (qnOmitCount > 0 && extendWhenAmbiguous && NamespaceContainsName(qnParts.Last(), qnOmitCount))
                qnOmitCount--;
            return string.Join(".", qnParts.Skip(qnOmitCount));
        }
        /// <summary>
        /// Checks the first Count minus omitNamespaceLevels entries of the stack, innermost first;
        /// when that count is zero or less, Take yields nothing and the result is false.
        /// </summary>
        private bool NamespaceContainsName(string name, int omitNamespaceLevels)
        {
            var realNamespaceScopeCount = currentNamespaceScope.Count - omitNamespaceLevels;
            return currentNamespaceScope.Take(realNamespaceScopeCount).Any(nsScope => nsScope.types.Any(name.Equals));
        }
        /// <summary>
        /// Counts the leading parts to drop, which is the length of the shared prefix but always
        /// leaves the last part: A.B.C under A.B gives 2 (C), A.X under A.B gives 1 (X), A.B under
        /// A.B.C gives 1 (B), and A under A gives 0 (A).
        /// </summary>
        internal static int GetQualifiedNameOmitCount(string[] qnParts, string[] currentNamespaceParts)
        {
            for (var i = 0; i < Math.Min(qnParts.Length, currentNamespaceParts.Length); ++i)
            {
                if (qnParts[i] != currentNamespaceParts[i])
                    return i;
            }
            if (qnParts.Length > currentNamespaceParts.Length)
                return currentNamespaceParts.Length;
            return qnParts.Length - 1;
        }
        /// <summary>
        /// The names are materialised at push time, so a lazy Select over members runs once;
        /// disposing the result pops the entry.
        /// </summary>
        private IDisposable NameScope(string name, IEnumerable<string> types)
        {
            currentNamespaceScope.Push((name, types.ToArray()));
            return new DisposableAction(() => currentNamespaceScope.Pop());
        }

        /// <summary>
        /// Each level adds four spaces at line starts; disposing the result undoes it.
        /// </summary>
        private IDisposable IndentScope()
        {
            ++indentDepth;
            return new DisposableAction(() => --indentDepth);
        }

        private void Indent()
        {
            if (!isBeginLine)
                return;
            builder.Append(new string(' ', indentDepth * 4));
        }

        /// <summary>
        /// Indentation is inserted only when the previous write ended a line, and the flag is then
        /// reset from this string's end. Newlines inside a string are not followed by indentation,
        /// and an empty string at a line start still writes the indentation and clears the flag.
        /// </summary>
        private TypeScriptFormatter Append(string str)
        {
            Indent();
            builder.Append(str);
            isBeginLine = str.EndsWith(Environment.NewLine);
            return this;
        }
        private TypeScriptFormatter Append(char c) => Append(c.ToString());
        private TypeScriptFormatter AppendLine(string str = "") => Append(str + Environment.NewLine);

        /// <summary>
        /// Writes the separator before every node but the first and the suffix after every node,
        /// including the last; with a newline separator and a semicolon suffix, each member sits on
        /// its own indented line ending in a semicolon, and the last line is left unterminated.
        /// </summary>
        private TypeScriptFormatter AppendAll(IEnumerable<TypeScriptNode> nodes, string separator = ", ", string suffix = "")
        {
            var s = string.Empty;
            foreach (var n in nodes)
            {
                Append(s);
                s = separator;
                n.Accept(this);
                if (!string.IsNullOrEmpty(suffix))
                    Append(suffix);
            }
            return this;
        }
    }
}
