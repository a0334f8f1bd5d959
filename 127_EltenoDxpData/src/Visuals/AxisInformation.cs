using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Visuals;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Contains information about a visual axis.
    /// </summary>
    [Serializable]
    [NotPersisted]
    sealed class AxisInformation : ISerializable
    {
        /// <summary>
        /// Creates a new instance of the <see cref="AxisInformation"/> class.
        /// </summary>
        public AxisInformation(QualifiedName name, HierarchyExpressionParsed expression, IList<ColumnExpressionParsed> keyExpression, bool isInner, InternalCategoryMode categoryMode, int levelCount)
        {
            // Reads name.Name here, so a null name throws NullReferenceException.
            QualifiedName = name;
            // Name is kept as its own field and also serialized on its own, so after
            // deserialization it does not depend on QualifiedName.
            Name = name.Name;
            Expression = expression;
            IsInner = isInner;
            CategoryMode = categoryMode;
            LevelCount = levelCount;
            // The list is stored by reference, so changes the caller makes to it later show
            // through KeyExpressions.
            KeyExpressions = keyExpression;
        }

        /// <summary>
        /// Used only by the runtime serializer. The key strings must match those written in
        /// GetObjectData, or reading throws SerializationException.
        /// </summary>
        AxisInformation(SerializationInfo info, StreamingContext context)
        {
            QualifiedName = (QualifiedName)info.GetValue("QualifiedName", typeof(QualifiedName));
            Name = info.GetString("Name");
            Expression = (HierarchyExpressionParsed)info.GetValue("Expression", typeof(HierarchyExpressionParsed));
            IsInner = info.GetBoolean("IsInner");
            // CategoryMode is read with GetValue and a cast, matching the typed AddValue in
            // GetObjectData.
            CategoryMode = (InternalCategoryMode)info.GetValue("CategoryMode", typeof(InternalCategoryMode));
            LevelCount = info.GetInt32("LevelCount");
            // Whatever concrete list was stored comes back, so that list type and its items must
            // be serializable too.
            KeyExpressions = (IList<ColumnExpressionParsed>) info.GetValue("KeyExpressions", typeof(IList<ColumnExpressionParsed>));
        }

        /// <summary>
        /// Gets the key of the axis.
        /// </summary>
        public IList<ColumnExpressionParsed> KeyExpressions { get; private set; }
    
        /// <summary>
        /// Gets the QualifiedName of the axis.
        /// </summary>
        public QualifiedName QualifiedName { get; private set; }
  
        /// <summary>
        /// Gets the name of the axis.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the expression of the axis.
        /// </summary>
        public HierarchyExpressionParsed Expression { get; private set; }

        /// <summary>
        /// Gets whether the axis is the inner axis.
        /// </summary>
        public bool IsInner { get; private set; }

        /// <summary>
        /// Gets the category mode of the axis.
        /// </summary>
        public InternalCategoryMode CategoryMode { get; private set; }

        /// <summary>
        /// Gets the levels count of the axis.
        /// </summary>
        public int LevelCount { get; private set; }

        /// <summary>
        /// These key names form the stored format. Renaming a key breaks reading data written
        /// before the change.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("QualifiedName", QualifiedName, typeof(QualifiedName));
            info.AddValue("Name", Name);
            info.AddValue("Expression", Expression, typeof(HierarchyExpressionParsed));
            info.AddValue("IsInner", IsInner);
            info.AddValue("CategoryMode", CategoryMode, typeof(InternalCategoryMode));
            info.AddValue("LevelCount", LevelCount);
            // Declared as IList, but the actual runtime type of the list is what gets written.
            info.AddValue("KeyExpressions", KeyExpressions, typeof(IList<ColumnExpressionParsed>));
        }
    }
}
