/*
 * Builds, orders and combines boolean filter expressions, each typed by a sorted set of hierarchy
 * definitions. Every expression compares first by that type and then by a kind-specific rule.
 * Composite expressions keep their operands in sorted sets built on that comparison, so equal
 * operands collapse and two composites can be compared or subset-tested by walking both sets in
 * step. And and Or resolve through one overload per concrete kind (double dispatch); the false
 * constant absorbs And and gives way to Or. A visitor renders any tree as indented text, and
 * static helpers pad operands with true terms or find an operand subset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	internal static class SubCubeCommons {
		/// <summary>
		/// Widens each operand to resultType by ANDing it with one true expression per hierarchy it
		/// lacks. For example, with resultType {H1,H2} and an operand typed {H1}, the operand
		/// becomes operand.And(True{H2}). The result keeps the composite's sorted operand order,
		/// and operands already covering resultType pass through unchanged.
		/// </summary>
		internal static IList<SubCubeExpression> InjectTrueInOperands<T>(SubCubeExpressionType resultType, SubCubeCompositeExpression<T> composite)
			where T : SubCubeExpression {
			var injectedOperands = new List<SubCubeExpression>();
			foreach (var operand in composite.Operands) {
				SubCubeExpression newOperand = operand;
				// Except yields the hierarchies of resultType missing from the operand, so an
				// operand that already spans resultType gets no extra terms.
				foreach (var additionalHierarchy in resultType.Except(operand.Type)) {
					newOperand = newOperand.And(new SubCubeTrueExpression(additionalHierarchy));
				}
				injectedOperands.Add(newOperand);
			}
			return injectedOperands;
		}

		/// <summary>
		/// Tests whether every operand of the smaller composite also appears in the larger one, and
		/// returns the smaller composite when it does. On equal counts composite1 counts as the
		/// smaller, so true then means both sets hold equal operands.
		/// </summary>
		internal static bool FindOperandSubset<T>(T composite1, T composite2, out T subExpression) where T : SubCubeCompositeExpression<SubCubeExpression> {
			T smallerComposite;
			T biggerComposite;
			if (composite1.Operands.Count <= composite2.Operands.Count) {
				smallerComposite = composite1;
				biggerComposite = composite2;
			} else {
				smallerComposite = composite2;
				biggerComposite = composite1;
			}
			IEnumerator<SubCubeExpression> smallerEnumerator = smallerComposite.Operands.GetEnumerator();
			IEnumerator<SubCubeExpression> biggerEnumerator = biggerComposite.Operands.GetEnumerator();
			// Both operand sets are sorted by the same comparer, so one forward pass over the
			// bigger set suffices. The smaller cursor advances only on a match. Example: smaller
			// {A,C} and bigger {A,B,C} match A, skip B, match C, and leave the smaller cursor
			// exhausted.
			bool smallerCanMove = smallerEnumerator.MoveNext();
			while (biggerEnumerator.MoveNext() && smallerCanMove) {
				if (biggerEnumerator.Current.CompareTo(smallerEnumerator.Current) == 0) {
					smallerCanMove = smallerEnumerator.MoveNext();
				}
			}
			// The smaller cursor still holds an unmatched operand, so some operand of the smaller
			// composite is absent from the bigger one. An empty smaller composite never reaches
			// this branch and counts as a subset.
			if (smallerCanMove) {
				// No match
				subExpression = default(T);
				return false;
			}
			subExpression = smallerComposite;
			return true;
		}
	}

    /// <summary>
    /// Base for expressions built from several operands of kind T. Operands are held in a sorted
    /// set ordered by SubCubeExpression.CompareTo, so an operand comparing equal to one already
    /// present is dropped.
    /// </summary>
    internal abstract class SubCubeCompositeExpression<T> : SubCubeExpression where T : SubCubeExpression {
        private readonly SortedSet<T> operands;

        protected SubCubeCompositeExpression(SubCubeExpressionType type, T left, T right)
            : base(type) {
            // The two-operand constructor applies no operand limit. If left and right compare
            // equal, the set keeps only one of them.
            this.operands = new SortedSet<T>(new SubCubeExpressionComparer()) { left, right };
        }

        protected SubCubeCompositeExpression(SubCubeExpressionType type, IEnumerable<T> operands)
            : base(type) {
            // A null sequence becomes an empty operand set. The limit is checked after duplicates
            // collapse, and exceeding the configured maximum throws ComplexityException.
            this.operands = new SortedSet<T>(operands ?? new List<T>(), new SubCubeExpressionComparer());
            if (this.operands.Count > Properties.Settings.Default.MdxFilteringMaxNumberOfCompositeOperands) {
                throw new ComplexityException();
            }
        }

        protected SubCubeCompositeExpression(SubCubeExpressionType type, IEnumerable<T> operands, T operand)
            : base(type) {
            this.operands = new SortedSet<T>(operands ?? new List<T>(), new SubCubeExpressionComparer());
            // The extra operand is counted before it is added, so an operand that duplicates an
            // existing one still counts toward the limit even though the set will drop it.
            if (this.operands.Count + 1 > Properties.Settings.Default.MdxFilteringMaxNumberOfCompositeOperands) {
                throw new ComplexityException();
            }
            this.operands.Add(operand);
        }

        public SortedSet<T> Operands {
            get { return operands; }
        }

        /// <summary>
        /// Orders composites by operand count first, then by the first pair of operands that differ
        /// in sorted order. Equal counts keep both enumerators in step, so the loop ends together
        /// on both sides.
        /// </summary>
        protected int CompareOperands(SubCubeCompositeExpression<T> right) {
            int compare = this.operands.Count - right.operands.Count;
            if (compare != 0) {
                return compare;
            }
            SortedSet<T>.Enumerator leftEnumerator = this.operands.GetEnumerator();
            SortedSet<T>.Enumerator rightEnumerator = right.operands.GetEnumerator();
            while (leftEnumerator.MoveNext() && rightEnumerator.MoveNext()) {
                compare = leftEnumerator.Current.CompareTo(rightEnumerator.Current);
                if (compare != 0) {
                    return compare;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adapts SubCubeExpression.CompareTo to IComparer. Because IComparer is contravariant,
        /// this comparer can also sort sets of any subclass T.
        /// </summary>
        private class SubCubeExpressionComparer : IComparer<SubCubeExpression> {
            public int Compare(SubCubeExpression left, SubCubeExpression right) {
                return left.CompareTo(right);
            }
        }
    }

    /// <summary>
    /// Root of all filter expressions. Type is fixed at construction and drives both ordering and
    /// the hierarchy list printed by the debugger.
    /// </summary>
    internal abstract class SubCubeExpression {
        protected SubCubeExpression(SubCubeExpressionType type) {
            this.Type = type;
        }

        public SubCubeExpressionType Type { get; private set; }

        /// <summary>
        /// Expressions over different hierarchy sets order by their types alone. Only same-typed
        /// expressions reach the kind-specific comparison.
        /// </summary>
        internal int CompareTo(SubCubeExpression right) {
            int compare = this.Type.CompareTo(right.Type);
            if (compare != 0) {
                return compare;
            }
            return this.CompareExpressionTo(right);
        }

        public abstract void Accept(SubCubeExpressionVisitor visitor);

        internal abstract SubCubeExpression InjectTrue(SubCubeExpressionType resultType);
        internal abstract bool IsFalse();
        internal abstract bool IsTrue();

        /// <summary>
        /// Entry points for combining two expressions of unknown kind. An implementation can call
        /// right.And(this), and overload resolution on its own static type picks the typed overload
        /// below, dispatching on both operands.
        /// </summary>
        internal abstract SubCubeExpression And(SubCubeExpression right);
        internal abstract SubCubeExpression Or(SubCubeExpression right);
        internal abstract SubCubeExpression Not();

        /// <summary>
        /// One overload per concrete kind, matching the nine Visit methods of
        /// SubCubeExpressionVisitor. Adding a new kind needs an overload here and in every
        /// subclass.
        /// </summary>
        internal abstract SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right);
        internal abstract SubCubeExpression And(SubCubeSingleHierarchyAndExpression right);
        internal abstract SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right);
        internal abstract SubCubeExpression And(SubCubeMultiHierarchyAndExpression right);
        internal abstract SubCubeExpression And(SubCubeSingleHierarchyOrExpression right);
        internal abstract SubCubeExpression And(SubCubeMultiHierarchyOrExpression right);
        internal abstract SubCubeExpression And(SubCubeNotExpression right);
        internal abstract SubCubeExpression And(SubCubeFalseExpression right);
        internal abstract SubCubeExpression And(SubCubeTrueExpression right);

        internal abstract SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right);
        internal abstract SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right);
        internal abstract SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right);
        internal abstract SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right);
        internal abstract SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right);
        internal abstract SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right);
        internal abstract SubCubeExpression Or(SubCubeNotExpression right);
        internal abstract SubCubeExpression Or(SubCubeFalseExpression right);
        internal abstract SubCubeExpression Or(SubCubeTrueExpression right);

        /// <summary>
        /// Called only when both types compare equal. Subclasses decide how same-typed expressions
        /// of their kind order against each other and against other kinds.
        /// </summary>
        protected abstract int CompareExpressionTo(SubCubeExpression right);

        /// <summary>
        /// Ordinal comparison of full type names gives a fixed order between different subclasses
        /// and returns 0 for two instances of the same class.
        /// </summary>
        protected int LexicalCompareTypeWith(SubCubeExpression right) {
            return String.CompareOrdinal(GetType().FullName, right.GetType().FullName);
        }
    }

	/// <summary>
	/// Renders an expression tree as text. Each node prints as "(Name /h1,h2/", then its children
	/// indented one level deeper, then ")". The builder, indent level and line state are per
	/// instance, and a fresh instance is created for each ToString call.
	/// </summary>
	internal class SubCubeExpressionDebugger : SubCubeExpressionVisitor {
		private readonly string indentText;
		private int indentLevel;
		private readonly System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		private bool isNewLine = true;

		private SubCubeExpressionDebugger(string indentText) {
			// Null selects the default indent unit ". ".
			this.indentText = indentText ?? ". ";
		}

		/// <summary>
		/// Repeats indentText once per level by expanding a run of asterisks. For example, level 2
		/// with ". " gives ". . ".
		/// </summary>
		private string Indent {
			get { return Strings.ReplaceOrdinal(new string('*', this.indentLevel), "*", this.indentText); }
		}

		public static string ToString(SubCubeExpression node, string indentText) {
			var instance = new SubCubeExpressionDebugger(indentText);
			node.Accept(instance);
			return instance.stringBuilder.ToString();
		}

		public static string ToString(SubCubeExpression node) {
			return ToString(node, null);
		}

		public override void Visit(SubCubeGroundSingleHierarchyAndExpression node) {
			WriteIndented(node, () => {
				// Each entry prints on its own indented line as level number, level unique name,
				// IN or NOT IN, and the braced member list.
				foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> pair in node.Operands) {
					LevelReference leftLevel = pair.Key;
					InHierarchyLevelMembersExpression rightExpr = pair.Value;
					WriteIndented(() => {
						// Write runs String.Format, so the doubled braces print as a single
						// literal brace.
						Write("{0} : {1} {2} {{", leftLevel.LevelNumber, leftLevel.UniqueName,
							  rightExpr.Negated
                                  ? "NOT IN"
                                  : "IN");
						bool first = true;
						foreach (HierarchyMemberReference member in rightExpr.Right) {
							if (first) {
								first = false;
							} else {
								WriteText(", ");
							}
							// Member names go through WriteText, which appends raw text without
							// formatting or indentation. The line is already started at this
							// point, so no indent is needed.
							WriteText(member.UniqueName);
						}
						// Prints the closing brace, again doubled because Write formats its input.
						Write("}}");
						WriteLine();
					});
				}
			});
		}

		public override void Visit(SubCubeSingleHierarchyAndExpression node) {
			VisitComposite(node);
		}

		public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node) {
			VisitComposite(node);
		}

		public override void Visit(SubCubeMultiHierarchyAndExpression node) {
			VisitComposite(node);
		}

		public override void Visit(SubCubeSingleHierarchyOrExpression node) {
			VisitComposite(node);
		}

		public override void Visit(SubCubeMultiHierarchyOrExpression node) {
			VisitComposite(node);
		}

		public override void Visit(SubCubeNotExpression node) {
			// A not node wraps its single operand as one indented child line.
			WriteIndented(node, () => {
				var operandExpression = node.Operand;
				WriteIndented(() => {
					operandExpression.Accept(this);
					WriteLine();
				});
			});
		}

		public override void Visit(SubCubeTrueExpression node) {
			WriteIndented(node, () => {});
		}

		public override void Visit(SubCubeFalseExpression node) {
			WriteIndented(node, () => {});
		}

		/// <summary>
		/// Shared rendering for every composite kind: one indented child line per operand, in
		/// sorted operand order.
		/// </summary>
		private void VisitComposite<T>(SubCubeCompositeExpression<T> node) where T : SubCubeExpression {
			WriteIndented(node, () => {
				foreach (T operandExpression1 in node.Operands) {
					// The lambda runs at once inside WriteIndented, so it always sees the operand
					// of the current iteration.
					var operandExpression = operandExpression1;
					WriteIndented(() => {
						operandExpression.Accept(this);
						WriteLine();
					});
				}
			});
		}

		/// <summary>
		/// With a node, writes its header and later its closing parenthesis. With null, it only
		/// deepens the indent for the action. The finally block restores the level even if the
		/// action throws, so later output keeps the right depth.
		/// </summary>
		private void WriteIndented(SubCubeExpression instance, Action action) {
			if (instance != null) {
				Write("(");
				Write(instance.GetType().Name);
				Write(" /");
				bool first = true;
				foreach (var hierachyDefinition in instance.Type) {
					if (first) {
						first = false;
					} else {
						Write(",");
					}
					Write(hierachyDefinition.UniqueIdentifier);
				}
				Write("/");
				WriteLine();
			}
			indentLevel++;
			try {
				if (action != null) {
					action();
				}
			} finally {
				indentLevel--;
			}
			// The closing parenthesis is written after the level is restored. If it starts a new
			// line, it aligns with the node's opening line.
			if (instance != null) {
				Write(")");
			}
		}

		private void WriteIndented(Action action) {
			WriteIndented(null, action);
		}

		/// <summary>
		/// Indentation is emitted only for the first write on a line, so several writes on one line
		/// share one indent.
		/// </summary>
		private SubCubeExpressionDebugger Write(string format, params object[] args) {
			if (this.isNewLine) {
				WriteText(this.Indent);
				this.isNewLine = false;
			}
			WriteText(String.Format( System.Globalization.CultureInfo.InvariantCulture, format, args));
			return this;
		}

		/// <summary>
		/// Consecutive WriteLine calls yield a single line break, because nothing is emitted while
		/// the line is still empty.
		/// </summary>
		private void WriteLine() {
			if (!this.isNewLine) {
				this.stringBuilder.AppendLine();
				this.isNewLine = true;
			}
		}

		private void WriteText([Localizable(false)] string text) {
			this.stringBuilder.Append(text);
		}
	}

    /// <summary>
    /// An ordered set of hierarchy definitions, sorted and deduplicated by ordinal
    /// UniqueIdentifier. Degree is the set size, and two types are the same when they hold the same
    /// identifiers.
    /// </summary>
    internal class SubCubeExpressionType : IEnumerable<HierarchyDefinition> {
        internal SubCubeExpressionType(HierarchyDefinition element) {
            this.Elements = new SortedSet<HierarchyDefinition>(new HierarchyDefinitionComparer()) { element };
        }

        /// <summary>
        /// Copies the elements, so later changes to either set do not affect the other.
        /// </summary>
        internal SubCubeExpressionType(SubCubeExpressionType original) {
            this.Elements = new SortedSet<HierarchyDefinition>(original.Elements, new HierarchyDefinitionComparer());
        }

        /// <summary>
        /// Union of both types. ExtendedBy uses it, and shared hierarchies appear once.
        /// </summary>
        private SubCubeExpressionType(SubCubeExpressionType left, SubCubeExpressionType right) {
            this.Elements = new SortedSet<HierarchyDefinition>(left.Elements, new HierarchyDefinitionComparer());
            this.Elements.UnionWith(right.Elements);
        }

        private SubCubeExpressionType(IEnumerable<HierarchyDefinition> elements) {
            this.Elements = new SortedSet<HierarchyDefinition>(elements, new HierarchyDefinitionComparer());
        }

        public int Degree { get { return this.Elements.Count; } }
        public bool IsSingleHierarchy { get { return this.Elements.Count == 1; } }
        public bool IsEmpty { get { return this.Elements.Count == 0; } }

        private SortedSet<HierarchyDefinition> Elements { get; set; }

        public IEnumerator<HierarchyDefinition> GetEnumerator() {
            return Elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public SubCubeExpressionType ExtendedBy(SubCubeExpressionType anotherTupleType) {
            return new SubCubeExpressionType(this, anotherTupleType);
        }

        /// <summary>
        /// LINQ Except matches elements by the default equality of HierarchyDefinition rather than
        /// by the identifier comparer. The remainder is re-sorted by identifier.
        /// </summary>
        internal SubCubeExpressionType Except(SubCubeExpressionType anotherTupleType) {
            return new SubCubeExpressionType(Elements.Except(anotherTupleType.Elements));
        }

        internal bool Contains(HierarchyDefinition hierarchy) {
            return this.Elements.Contains(hierarchy);
        }

        internal bool IsDisjoint(SubCubeExpressionType right) {
            return !this.Elements.Overlaps(right.Elements);
        }

        /// <summary>
        /// Returns the hierarchy with the smallest identifier. On an empty set, SortedSet.Min
        /// returns the default value.
        /// </summary>
        internal HierarchyDefinition First() {
            return this.Elements.Min;
        }

        internal bool IsSameTypeAs(SubCubeExpressionType anotherType) {
            return this.CompareTo(anotherType) == 0;
        }

        /// <summary>
        /// Orders by element count first, then by the first differing identifier in sorted order.
        /// For example, {A,B} against {A,C} compares B with C and returns a negative number.
        /// </summary>
        internal int CompareTo(SubCubeExpressionType right) {
            int compare = this.Elements.Count - right.Elements.Count;
            if (compare != 0) {
                return compare;
            }
            IComparer<HierarchyDefinition> comparer = this.Elements.Comparer;
            SortedSet<HierarchyDefinition>.Enumerator leftEnumerator = this.Elements.GetEnumerator();
            SortedSet<HierarchyDefinition>.Enumerator rightEnumerator = right.Elements.GetEnumerator();
            while (leftEnumerator.MoveNext()) {
                // Equal counts guarantee that the right side has an element here, so the MoveNext
                // result can be ignored.
                rightEnumerator.MoveNext();
                compare = comparer.Compare(leftEnumerator.Current, rightEnumerator.Current);
                if (compare != 0) {
                    return compare;
                }
            }
            return 0;
        }

        private class HierarchyDefinitionComparer : IComparer<HierarchyDefinition> {
            public int Compare(HierarchyDefinition x, HierarchyDefinition y) {
                return string.CompareOrdinal(x.UniqueIdentifier, y.UniqueIdentifier);
            }
        }
    }

    /// <summary>
    /// One Visit method per concrete expression kind. Each Accept calls the overload matching its
    /// own class.
    /// </summary>
    internal abstract class SubCubeExpressionVisitor {
        public abstract void Visit(SubCubeGroundSingleHierarchyAndExpression node);
        public abstract void Visit(SubCubeSingleHierarchyAndExpression node);
        public abstract void Visit(SubCubeSimpleMultiHierarchyAndExpression node);
        public abstract void Visit(SubCubeMultiHierarchyAndExpression node);
        public abstract void Visit(SubCubeSingleHierarchyOrExpression node);
        public abstract void Visit(SubCubeMultiHierarchyOrExpression node);
        public abstract void Visit(SubCubeNotExpression node);
        public abstract void Visit(SubCubeTrueExpression node);
        public abstract void Visit(SubCubeFalseExpression node);
    }

    /// <summary>
    /// The always-false constant over its hierarchies. And with any kind returns this, and Or
    /// returns the other operand.
    /// </summary>
    internal class SubCubeFalseExpression : SubCubeExpression {
        internal SubCubeFalseExpression(HierarchyDefinition hierarchy)
            : base(new SubCubeExpressionType(hierarchy)) {}

        internal SubCubeFalseExpression(SubCubeExpressionType type) : base(type) {}

        public override void Accept(SubCubeExpressionVisitor visitor) {
            visitor.Visit(this);
        }

        /// <summary>
        /// Stays false and only widens its type to resultType.
        /// </summary>
        internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType) {
            return new SubCubeFalseExpression(resultType);
        }

        internal override bool IsFalse() {
            return true;
        }

        internal override bool IsTrue() {
            return false;
        }

        /// <summary>
        /// Re-dispatches with this as the argument, so the right operand's
        /// And(SubCubeFalseExpression) overload makes the decision.
        /// </summary>
        internal override SubCubeExpression And(SubCubeExpression right) {
            return right.And(this);
        }

        internal override SubCubeExpression Or(SubCubeExpression right) {
            return right.Or(this);
        }

        internal override SubCubeExpression Not() {
            // The negation is true over a copied type, so the two expressions do not share a
            // hierarchy set.
            return new SubCubeTrueExpression(new SubCubeExpressionType(this.Type));
        }

        /// <summary>
        /// False absorbs any conjunct, and the result keeps this expression's type.
        /// </summary>
        internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeNotExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeFalseExpression right) {
            return this;
        }

        internal override SubCubeExpression And(SubCubeTrueExpression right) {
            return this;
        }

        /// <summary>
        /// False is the identity for Or, so the other operand is returned unchanged.
        /// </summary>
        internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeNotExpression right) {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeFalseExpression right) {
            // Or of two false expressions stays false and returns this one.
            return this;
        }

        internal override SubCubeExpression Or(SubCubeTrueExpression right) {
            return right;
        }

        protected override int CompareExpressionTo(SubCubeExpression right) {
            // Reached only when types are equal. Two false expressions then compare 0, so a sorted
            // operand set keeps just one, while other kinds order by class name.
            return LexicalCompareTypeWith(right);
        }
    }
}
