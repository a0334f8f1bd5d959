/*
 * Keeps a relation between two data tables as a document node: each side has a column expression
 * and a transform expression, stored as pretty-printed text in read-only ManagedExpression
 * properties, plus a cross-reference property to its table, with one relation type for the pair. A
 * runtime IsValid property is recomputed by a shared stateless computer whenever the dependency
 * trigger fires. The computer reparses all four texts and type-checks the two sides in separate
 * contexts. Serialization writes every stored value. Reading a node persisted before major version
 * 17 supplies default transforms instead.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data
{
    [Serializable]
    [PersistenceVersion(17, 0)]
    internal class ColumnRelationNode : DocumentNode
    {
        /// <summary>
        /// One computer is shared by every instance; it works only on the node passed to it and
        /// holds no state of its own.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> IsValidCompute = ComputeIsValid();

        private static StatelessPropertyComputer<bool> ComputeIsValid()
        {
            // Each evaluation reparses the stored text, so the result follows the current
            // expression input rather than what the constructor was given.
            return documentNode =>
            {
                var node = (ColumnRelationNode)documentNode;

                var leftExpression = ColumnExpressionParsed.Create(node.descriptorLeftExpression.InputExpression, node);
                var leftTransform = ColumnExpressionParsed.Create(node.descriptorLeftTransform.InputExpression, node);
                var rightExpression = ColumnExpressionParsed.Create(node.descriptorRightExpression.InputExpression, node);
                var rightTransform = ColumnExpressionParsed.Create(node.descriptorRightTransform.InputExpression, node);

                // If any one of the four texts fails to parse, the result is false and no services
                // are fetched.
                if (!leftExpression.IsValid || !leftTransform.IsValid || !rightExpression.IsValid || !rightTransform.IsValid)
                    return false;

                var methodRegistry = node.Context.GetService<GlobalMethodRegistry>();
                var dataPropertyRegistry = node.Context.GetService<IDataPropertyRegistry>();
                var session = node.Context.GetService<CxxSession>();

                // The left and right sides get separate contexts, and each receives only its own
                // side's name mapper with a null qualifier. Names in one side's expression
                // therefore resolve only through that side's mapper.
                var leftContext = new QualifiedTypeCheckContext(methodRegistry, dataPropertyRegistry, session);
                leftContext.Add(node.descriptorLeftExpression.NameMapper, default(string));
                var rightContext = new QualifiedTypeCheckContext(methodRegistry, dataPropertyRegistry, session);
                rightContext.Add(node.descriptorRightExpression.NameMapper, default(string));

                // Only the success flag is used; the five out values produced by the type check
                // are discarded.
                return ColumnRelation.TryTypeCheck(
                    leftExpression, leftContext,
                    rightExpression, rightContext,
                    leftTransform, rightTransform,
                    out _, out _, out _, out _, out _);
            };
        }

        /// <summary>
        /// The dependency covers only InputChangedButNotExpression on the left and right expression
        /// descriptors. A change reported by a transform descriptor does not by itself trigger a
        /// recompute.
        /// </summary>
        private static Trigger GetIsValidTrigger(DocumentNode documentNode)
        {
            var node = (ColumnRelationNode)documentNode;
            var leftExpressionChange = Trigger.CreatePropertyTrigger(node.descriptorLeftExpression, ManagedExpression.PropertyNames.InputChangedButNotExpression);
            var rightExpressionChange = Trigger.CreatePropertyTrigger(node.descriptorRightExpression, ManagedExpression.PropertyNames.InputChangedButNotExpression);
            return Trigger.CreateCompositeTrigger(leftExpressionChange, rightExpressionChange);
        }

        /// <summary>
        /// The method group is stored once as a static delegate and shared by every instance, like
        /// the computer.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IsValidTrigger = GetIsValidTrigger;

        /// <summary>
        /// IsValid is the only publicly exposed property name. The stored parts use the private
        /// names below.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName IsValid = CreatePropertyName("IsValid");
        }

        /// <summary>
        /// These names are the keys used both to create the properties and to read and write them
        /// during serialization, so renaming one breaks reading of existing persisted data.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            public static readonly PropertyName LeftExpression = CreatePropertyName("LeftExpression");
            public static readonly PropertyName LeftTransform = CreatePropertyName("LeftTransform");
            public static readonly PropertyName LeftTable = CreatePropertyName("LeftTable");
            public static readonly PropertyName RightExpression = CreatePropertyName("RightExpression");
            public static readonly PropertyName RightTransform = CreatePropertyName("RightTransform");
            public static readonly PropertyName RightTable = CreatePropertyName("RightTable");
            public static readonly PropertyName RelationType = CreatePropertyName("RelationType");
        }

        /// <summary>
        /// The cached validity is not persisted; both constructors recreate it through
        /// InitRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isValid;
        private readonly ManagedExpression descriptorLeftExpression;
        private readonly ManagedExpression descriptorLeftTransform;
        private readonly UndoableCrossReferenceProperty<DataTable> leftTable;
        private readonly ManagedExpression descriptorRightExpression;
        private readonly ManagedExpression descriptorRightTransform;
        private readonly UndoableCrossReferenceProperty<DataTable> rightTable;
        /// <summary>
        /// A plain field, but it is still written and read through the read-only property helpers
        /// under the RelationType key.
        /// </summary>
        private readonly RelationType relationType;

        /// <summary>
        /// Each parsed expression is turned back into text, comments included, and only that text
        /// is kept; the getters reparse it on demand.
        /// </summary>
        public ColumnRelationNode(DataTable leftTable, ColumnExpressionParsed leftExpression, ColumnExpressionParsed leftTransform, DataTable rightTable, ColumnExpressionParsed rightExpression, ColumnExpressionParsed rightTransform, RelationType relationType)
            : base()
        {
            this.relationType = relationType;

            CreateProperty(PrivatePropertyNames.LeftTable, out this.leftTable, leftTable);
            CreateProperty(PrivatePropertyNames.RightTable, out this.rightTable, rightTable);
            CreateReadOnlyProperty(PrivatePropertyNames.LeftExpression, new ManagedExpression(leftExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments)), out this.descriptorLeftExpression);
            CreateReadOnlyProperty(PrivatePropertyNames.LeftTransform, new ManagedExpression(leftTransform.PrettyPrint(PrettyPrintContext.DefaultWithComments)), out this.descriptorLeftTransform);
            CreateReadOnlyProperty(PrivatePropertyNames.RightExpression, new ManagedExpression(rightExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments)), out this.descriptorRightExpression);
            CreateReadOnlyProperty(PrivatePropertyNames.RightTransform, new ManagedExpression(rightTransform.PrettyPrint(PrettyPrintContext.DefaultWithComments)), out this.descriptorRightTransform);

            // Created last, after all descriptor fields are assigned, because the trigger and the
            // computer read those fields.
            InitRuntimeProperties(out isValid);
        }

        /// <summary>
        /// Values are looked up by key, so the read order here need not match the write order in
        /// GetObjectData.
        /// </summary>
        private ColumnRelationNode(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LeftExpression, out this.descriptorLeftExpression);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RightExpression, out this.descriptorRightExpression);

            DeserializeProperty(info, context, PrivatePropertyNames.LeftTable, out this.leftTable);
            DeserializeProperty(info, context, PrivatePropertyNames.RightTable, out this.rightTable);
            DeserializeReadOnlyProperty(info, context, ColumnRelationNode.PrivatePropertyNames.RelationType, out this.relationType);

            // Data persisted under an older major version has no transform entries. For a stream
            // at version 16, for example, both transforms become the escaped ValueColumnName
            // identifier.
            var version = GetPersistedVersion(info, context, typeof(ColumnRelationNode));
            if (version.MajorVersion < 17)
            {
                var expr = ExpressionUtilities.EscapeIdentifier(ColumnRelation.ValueColumnName);
                CreateReadOnlyProperty(PrivatePropertyNames.LeftTransform, new ManagedExpression(expr), out this.descriptorLeftTransform);
                CreateReadOnlyProperty(PrivatePropertyNames.RightTransform, new ManagedExpression(expr), out this.descriptorRightTransform);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LeftTransform, out this.descriptorLeftTransform);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RightTransform, out this.descriptorRightTransform);
            }

            InitRuntimeProperties(out isValid);
        }

        public bool IsValid
        {
            get { return isValid.Value; }
        }

        public ColumnExpressionParsed LeftExpression
        {
            // Each call parses again and returns a new object, which may be invalid; check IsValid
            // or use the Try methods before relying on it.
            get { return ColumnExpressionParsed.Create(this.descriptorLeftExpression.InputExpression, this); }
        }

        public ColumnExpressionParsed LeftTransform
        {
            get => ColumnExpressionParsed.Create(this.descriptorLeftTransform.InputExpression, this);
        }

        public ColumnExpressionParsed RightExpression
        {
            get { return ColumnExpressionParsed.Create(this.descriptorRightExpression.InputExpression, this); }
        }

        public ColumnExpressionParsed RightTransform
        {
            get => ColumnExpressionParsed.Create(this.descriptorRightTransform.InputExpression, this);
        }

        public DataTable RightTable
        {
            get { return rightTable.Value; }
        }

        public DataTable LeftTable
        {
            get { return leftTable.Value; }
        }

        public ColumnRelation AsDescriptor()
        {
            return new ColumnRelation(this);
        }

        /// <summary>
        /// Matches by reference, so another DataTable instance with the same content does not
        /// count. A null argument matches any side whose table reference is null.
        /// </summary>
        public bool ConnectsTable(DataTable dataTable)
        {
            return IsLeftTable(dataTable) || IsRightTable(dataTable);
        }

        public bool IsLeftTable(DataTable dataTable)
        {
            return ReferenceEquals(this.leftTable.Value, dataTable);
        }

        public bool IsRightTable(DataTable dataTable)
        {
            return ReferenceEquals(this.rightTable.Value, dataTable);
        }

        /// <summary>
        /// The out value is assigned even when false is returned, so the caller can still inspect
        /// the invalid parse.
        /// </summary>
        public bool TryGetLeftExpression(out ColumnExpressionParsed leftExpression)
        {
            leftExpression = ColumnExpressionParsed.Create(this.descriptorLeftExpression.InputExpression, this);
            return leftExpression.IsValid;
        }

        public bool TryGetRightExpression(out ColumnExpressionParsed rightExpression)
        {
            rightExpression = ColumnExpressionParsed.Create(this.descriptorRightExpression.InputExpression, this);
            return rightExpression.IsValid;
        }

        /// <summary>
        /// Writes all seven values, including both transforms, which is the layout the version-17
        /// branch of the deserializing constructor reads.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LeftExpression, this.descriptorLeftExpression);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LeftTransform, this.descriptorLeftTransform);
            SerializeProperty(info, context, this.leftTable);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RightExpression, this.descriptorRightExpression);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RightTransform, this.descriptorRightTransform);
            SerializeProperty(info, context, this.rightTable);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RelationType, this.relationType);
        }

        /// <summary>
        /// Shared by both constructors so that the runtime property gets the same trigger and
        /// computer whether the node is new or deserialized.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<bool> localIsValid)
        {
            CreateRuntimeProperty(PropertyNames.IsValid, out localIsValid, IsValidTrigger, IsValidCompute);
        }
    }
}
