/*
 * Holds one shared instance of each built-in emitter and exposes them as a list in a fixed order.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal static class TypeScriptEmitters
    {
        public static readonly ITypeScriptEmitter Enums = new EnumEmitter();

        public static readonly ITypeScriptEmitter Dtos = new TsDtoEmitter();

        public static readonly ITypeScriptEmitter Natives = new NativeTypesEmitter();

        public static readonly ITypeScriptEmitter Guid = new GuidEmitter();

        public static readonly ITypeScriptEmitter Maps = new IndexedObjectEmitter();

        public static readonly ITypeScriptEmitter Arrays = new ArrayEmitter();

        public static readonly ITypeScriptEmitter Nullables = new NullableEmitter();

        public static readonly ITypeScriptEmitter DataTransferTypes = new DataTransferTypeEmitter();

        public static readonly ITypeScriptEmitter UnionTypes = new UnionTypeEmitter();

        /// <summary>
        /// Builds a new array on each access but reuses the shared instances. If callers try
        /// emitters in list order, Natives handle string before Arrays sees it as
        /// IEnumerable&lt;char&gt;. DataTransferTypes comes last because it accepts any type.
        /// </summary>
        public static IReadOnlyList<ITypeScriptEmitter> All => new[] {
                   Natives,
                   Nullables,
                   Maps,
                   Arrays,
                   Dtos,
                   Enums,
                   Guid,
                   UnionTypes,
                   DataTransferTypes
               };
    }
}
