using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.TypeScript {
	internal class TypeScriptSyntaxScope : IEnumerable<TypeScriptSyntaxType> {
		private readonly Stack<TypeScriptSyntaxType> currentSyntaxScope = new Stack<TypeScriptSyntaxType>();

		public TypeScriptSyntaxType Current() {
			if(currentSyntaxScope.Count <= 0) {
				return TypeScriptSyntaxType.None;
			}

			return currentSyntaxScope.Peek();
		}

		/// <summary>
		/// Stack enumeration yields the innermost scope first.
		/// </summary>
		public IEnumerator<TypeScriptSyntaxType> GetEnumerator() {
			return currentSyntaxScope.GetEnumerator();
		}

		public bool IsTopLevel() {
			return currentSyntaxScope.Count == 0;
		}

		/// <summary>
		/// Dispose pops whatever is on top, so handles must be disposed in reverse order of
		/// creation.
		/// </summary>
		public IDisposable Scope(TypeScriptSyntaxType scope) {
			currentSyntaxScope.Push(scope);
			return new DisposableAction(() => {
				currentSyntaxScope.Pop();
			});
		}

		/// <summary>
		/// Tests if current syntax scope ends with a certain sequence of TypeScriptSyntaxType.
		/// </summary>
		/// <param name="sequence">The expected TypeScriptSyntaxType sequence.</param>
		/// <returns>true if the syntax stack ends with the specified sequence.</returns>
		public bool SyntaxScopeEndsWith(params TypeScriptSyntaxType[] sequence) {
			if(currentSyntaxScope.Count < sequence.Length) {
				return false;
			}

			// ToArray is innermost-first; taking the innermost entries and reversing gives
			// outer-to-inner order. With A, B, C pushed, (B, C) matches. An empty sequence always
			// matches.
			var tests = currentSyntaxScope.ToArray()
				.Take(sequence.Length)
				.Reverse();
			return Enumerable.SequenceEqual(tests, sequence);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
