/*
 * Writes an object graph as one XML document under a Root element. Serialize starts a depth-first
 * walk, and SerializeValue picks each value's path from its declared type: reference types go
 * through the reference methods, value types through SerializeValueTypeValue, and an UnknownEnum
 * declaration is written directly. Each aggregate, type description and struct gets an id from one
 * ObjectIDGenerator, and an object met again is written as an ObjectRef or TypeRef with that id
 * instead of a second copy. While saving, nodes reached only through non-owning references wait in
 * pendingSerializations until an owning reference writes them, and any left at the end make
 * Serialize fail. All per-walk state lives in fields that the methods share, so calls to Serialize
 * on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Persistence.Xml {

	/// <summary>
	/// Keeps the constructor settings for its whole life; the fields marked nullable are only
	/// filled in while Serialize runs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SerializationFormatter {
		#region Private Data

		/// <summary>
		/// Shared by all instances; used for the error about duplicate owning references and for
		/// trace output when a type description is first written.
		/// </summary>
		static log4net.ILog log = log4net.LogManager.GetLogger(typeof(SerializationFormatter));
		StreamingContext context;
		/// <summary>
		/// May be null. When set, ShallPrune turns a non-owning target into an owning one and
		/// suppresses the duplicate-owner error for that node.
		/// </summary>
		PrunerBase pruner;
		XmlWriter xmlWriter;
		/// <summary>
		/// Consulted in BuildTypeInfo to swap a type's full name for the persisting version; never
		/// null after construction.
		/// </summary>
		readonly CompatibilityTable compatibilityTable;
		/// <summary>
		/// Gives one SerializedTypeInfo instance per Type, so the id generator hands out one id per
		/// type and every later use becomes a TypeRef.
		/// </summary>
		Dictionary<Type, SerializedTypeInfo>/*?*/ typeInfoDict; //Saved copy of all encountered types (System and other)
		Dictionary<string, SerializedTypeInfo>/*?*/ missingTypeInfoDict; //Saved copy of all missing types
		SystemTypeSerializationSettings systemTypeSerializationSettings;
		/// <summary>
		/// Saves the enclosing ExtensionContext while an extension node's contents are written.
		/// </summary>
		Stack<IContext>/*?*/ contextStack;
		IContext/*?*/ extensionContext;
		/// <summary>
		/// Compared by reference, so two distinct nodes that are equal by Equals are still tracked
		/// apart.
		/// </summary>
		Set<object>/*?*/ pendingSerializations;
		/// <summary>
		/// Registers each aggregate as it is written and raises the serialized event once the walk
		/// has succeeded.
		/// </summary>
		SerializationObjectManager/*?*/ objManager = null;
		/// <summary>
		/// Ids from ObjectIDGenerator start at 1, which leaves 0 free for SerializeNull.
		/// </summary>
		ObjectIDGenerator/*?*/ idGenerator;

		#endregion

		#region Constructor

		/// <summary>
		/// A null compatibility table or null system type settings are replaced by defaults. When
		/// the current session overrides turn it on, extra forbidden system types are appended to
		/// the settings' list before any walk runs.
		/// </summary>
		internal SerializationFormatter(StreamingContext context, PrunerBase pruner, XmlWriter xmlWriter,
			CompatibilityTable compatibilityTable, SystemTypeSerializationSettings systemTypeSerializationSettings) {
			this.context = context;
			this.pruner = pruner;
			this.xmlWriter = xmlWriter;
			this.compatibilityTable = compatibilityTable ?? new CompatibilityTable();
			this.systemTypeSerializationSettings = systemTypeSerializationSettings ?? new SystemTypeSerializationSettings();

			SessionOverrides sessionOverrides = SessionOverrides.CurrentOverrides;
			if (sessionOverrides != null) {
				var immutablePreferences = sessionOverrides.ImmutablePreferences;
				if (immutablePreferences != null && immutablePreferences.UseAdditionalSystemTypesNotAllowedToBePersisted) {
					this.systemTypeSerializationSettings.TypesNotAllowedToBePersisted.AddRange(immutablePreferences.AdditionalSystemTypesNotAllowedToBePersisted);
				}
			}
		}

		#endregion

		/// <summary>
		/// Creates fresh per-walk state, writes the root element with its namespace declarations
		/// and schema version, then writes the graph. It returns the id generator so the caller can
		/// map objects to the ids in the output. Exceptions other than CanceledException are
		/// wrapped into a serialization exception. The serialized event and the clearing of state
		/// happen only on success; after a failure the per-walk fields keep their values until the
		/// next call replaces them.
		/// </summary>
		internal ObjectIDGenerator Serialize(object graph) {
			Robustness.ValidateArgumentNotNull("graph", graph);

			objManager = new SerializationObjectManager(context);
			idGenerator = new ObjectIDGenerator();
			typeInfoDict = new Dictionary<Type, SerializedTypeInfo>();
			missingTypeInfoDict = new Dictionary<string, SerializedTypeInfo>();
			contextStack = new Stack<IContext>();
			// Reference equality, so pending nodes are matched by identity.
			IEqualityComparer<object> comparer = ReferenceEqualityComparer<object>.Default;
			pendingSerializations = new Set<object>(comparer);

			try {

				string rootTypeName = (graph != null) ? graph.GetType().FullName : typeof(object).FullName;
				// The outermost extension context is named after the root object's type; each
				// extension node pushes a nested one.
				extensionContext = new ExtensionContext(rootTypeName);

				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("Root");
				xmlWriter.WriteAttributeString("xmlns", "xsi", "http://www.w3.org/2000/xmlns/", "http://www.w3.org/2001/XMLSchema-instance");
				xmlWriter.WriteAttributeString("xmlns", "xsd", "http://www.w3.org/2000/xmlns/", "http://www.w3.org/2001/XMLSchema");
				xmlWriter.WriteAttributeString("xmlns", "http://www.vendor.example/schemas/Document1.0.xsd");
				// The graph that follows is declared as object, so a root of any runtime type goes
				// through the reference path.
				xmlWriter.WriteAttributeString("SchemaVersion", "1.0");

				// Object graph
				SerializeValue(graph, new RootReferenceInfo(typeof(object)));

				// serialized End Of Stream
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				// Flushed before the pending check, so all output reaches the underlying writer
				// even when that check then throws.
				xmlWriter.Flush();

				// A non-empty set means some node was reached only through non-owning references,
				// so its ObjectRef id refers to nothing in the output. For example, if node N is
				// reachable only through a non-owning reference, N stays in the set and the call
				// fails with a message naming N's type.
				if (pendingSerializations.Count != 0) {
					//a non-owning reference referred to an object that was not serialized
					string message = "The serialized (fragment of the) document contains non-owning references to document nodes that are not part of (the fragment of) the document (details follow):";
					foreach (var node in pendingSerializations) {
						message += Environment.NewLine + Localization.Format("One of the references is to an object of type {0}.", node.GetType());
					}
					throw new InvalidOperationException(message);
				}
			} catch (CanceledException) {
				// Cancellation passes through unchanged instead of being wrapped.
				throw;
			} catch (Exception e) {
				throw SerException.TurnIntoSerException(e).GetSerializationException();
			}

			// Reached only after a complete, successful walk.
			objManager.RaiseOnSerializedEvent();

			// Kept before the fields are cleared so it can still be returned.
			ObjectIDGenerator savedIdGenerator = idGenerator;
			objManager = null;
			idGenerator = null;
			contextStack = null;
			extensionContext = null;
			pendingSerializations = null;

			//to avoid a memory leak
			extensionContext = null!;
			typeInfoDict = null!;
			missingTypeInfoDict = null!;

			return savedIdGenerator;
		}

		/// <summary>
		/// Writes id 0 as the reference. Real ids start at 1, so 0 always means null.
		/// </summary>
		private void SerializeNull() {
			xmlWriter.WriteStartElement("ObjectRef");
			xmlWriter.WriteAttributeString("Value", "0");
			xmlWriter.WriteEndElement();
		}


		/// <summary>
		/// Unwraps a NonOwningReference into its target and the wrapper's declared type. The target
		/// counts as owning only when a pruner exists and prunes it, and then it is written in
		/// full. Only the Persistence state tells owning from non-owning references; in any other
		/// state every reference is written as an aggregate by identity.
		/// </summary>
		private void SerializeReference(object? obj, ReferenceInfo referenceInfo) {
			Debug.Assert(!referenceInfo.DeclaredType.IsValueType);

			bool owning = true;

			var nonOwning = obj as NonOwningReference;
			if (nonOwning != null) {
				obj = nonOwning.Target;
				owning = pruner != null && pruner.ShallPrune(obj);
				// This changes the caller's reference info, which the extension check in
				// SerializeExtensionWhileSaving reads later.
				referenceInfo.DeclaredType = nonOwning.DeclaredType;
			}

			if (context.State == StreamingContextStates.Persistence) {
				SerializeReferenceWhileSaving(obj, referenceInfo, owning);
				return;
			}

			//not saving, e.g. copying

			SerializeReferencedAggregate(obj);

		}

		/// <summary>
		/// The non-owning branch casts to Node, so a non-owning target must be a Node or null.
		/// </summary>
		private void SerializeReferenceWhileSaving(object? obj, ReferenceInfo referenceInfo, bool owning) {
			if (owning) {
				SerializeOwningReferenceWhileSaving(obj, referenceInfo);
			} else {
				SerializeNonOwningReferenceWhileSaving((Node?)obj, referenceInfo);
			}
		}

		/// <summary>
		/// Writes only an id. A node seen here for the first time is recorded as pending; if an
		/// owning reference reaches it later, SerializeDocumentNodeWhileSaving removes it and
		/// writes the full node under the same id.
		/// </summary>
		private void SerializeNonOwningReferenceWhileSaving(Node? node, ReferenceInfo referenceInfo) {
			if (node == null) {
				//there is no object
				SerializeNull();
				return;
			}

			bool firstTime;
			long id = idGenerator.GetId(node, out firstTime);
			if (firstTime) {
				pendingSerializations.Add(node); //don't serialize an object not intended to be serialized
			}

			xmlWriter.WriteStartElement("ObjectRef");
			xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(id));
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Document nodes get the owning-node handling; any other object is written as an
		/// aggregate, keyed by its identity.
		/// </summary>
		private void SerializeOwningReferenceWhileSaving(object? obj, ReferenceInfo referenceInfo) {
			var node = obj as Node;
			if (node != null) {
				SerializeDocumentNodeWhileSaving(node, referenceInfo);
				return;
			}

			SerializeReferencedAggregate(obj);
		}

		/// <summary>
		/// Writes the full node on its first visit, or on the first owning visit after only
		/// non-owning ones. Any other repeat is written as an ObjectRef, and an error is logged
		/// unless the pruner prunes the node.
		/// </summary>
		private void SerializeDocumentNodeWhileSaving(Node node, ReferenceInfo referenceInfo) {
			bool firstTime;
			long id = idGenerator.GetId(node, out firstTime);
			if (!firstTime) {
				//the node has been encountered before: either a non-owning reference has added it to the
				//pending serializations, or there is more than one owning reference to it.
				if (pendingSerializations.Contains(node)) {
					// Removing the node marks it as written; execution falls through and writes
					// the full node under the id already handed out.
					pendingSerializations.Remove(node);
				} else {
					bool wasPruned = (pruner != null) && pruner.ShallPrune(node);
					if (log.IsErrorEnabled && !wasPruned) { //if the node was pruned, it is expected that a non-owning reference refer to the node
						string msg = String.Format("There is more than one owning reference to a document node with ID {0} and type {1}. ", id, node.GetType()) +
							"This can occur when the document contains extensions that are not available in runtime. " +
							"See prior log entries by DeserializationFormatter that it 'Cannot bind type'.";
						log.Error(msg);
					}

					//serialize the object as an ObjectRef
					xmlWriter.WriteStartElement("ObjectRef");
					xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(id));
					xmlWriter.WriteEndElement();
					return;
				}
			}

			//Check if extension 
			if (ExtensionAttribute.IsExtension(node.GetType())) {
				// Extension nodes are written inside their own ExtensionContext; other nodes are
				// written directly.
				SerializeExtensionWhileSaving(node, id, referenceInfo);
			} else {
				SerializeReferencedAggregateWitdId(id, node, false);
			}
		}

		/// <summary>
		/// Checks that the reference may point at this extension type, then writes the node inside
		/// a new ExtensionContext named after the type. The previous context is pushed first and
		/// popped afterwards, so nested extensions restore their parents in order.
		/// </summary>
		private void SerializeExtensionWhileSaving(Node node, long id, ReferenceInfo referenceInfo) {
			Type extensionType = node.GetType();

			ExtensionInfo extensionInfo = new ExtensionInfo(extensionType);
			extensionInfo.CheckReference(referenceInfo);

			contextStack.Push(extensionContext);
			extensionContext = new ExtensionContext(extensionType.FullName);

			SerializeReferencedAggregateWitdId(id, node, false);

			extensionContext = contextStack.Pop();
		}

		/// <summary>
		/// Used for non-node objects while saving and for every reference when not saving. A
		/// NonOwningReferenceArray is replaced by its NodeArray, with a flag telling the array
		/// writer to treat the elements as non-owning. Identity decides the rest: the first
		/// sighting writes the full object, and later ones write an ObjectRef.
		/// </summary>
		private void SerializeReferencedAggregate(object? obj) {
			//NOTE there is no reference info from the parent. We must take care not to use any.

			bool nonOwningReferenceArrayFlag = false;
			var nonOwning = obj as NonOwningReferenceArray;
			if (nonOwning != null) {
				obj = nonOwning.NodeArray;
				nonOwningReferenceArrayFlag = true;
			}

			if (obj == null) {
				//there is no object
				SerializeNull();
				return;
			}

			bool firstTime;
			long id = idGenerator.GetId(obj, out firstTime);
			if (firstTime) {
				//obj has not been serialized yet
				SerializeReferencedAggregateWitdId(id, obj, nonOwningReferenceArrayFlag);
			} else {
				//serialize the object as an ObjectRef
				xmlWriter.WriteStartElement("ObjectRef");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(id));
				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Registers the object, then dispatches in order: arrays (including UnknownObjectArray),
		/// strings, Type objects, and finally any other object through its SerializationInfo. The
		/// id becomes the element's Id attribute, so later ObjectRefs point to it.
		/// </summary>
		private void SerializeReferencedAggregateWitdId(long id, object obj, bool nonOwningReferenceArrayFlag) {
			objManager.RegisterObject(obj);
			Type objType = obj.GetType();

			if (objType.IsArray || obj is UnknownObjectArray) {
				SerializeArray(id, obj, objType, nonOwningReferenceArrayFlag);
				return;
			}

			string strObj = obj as string;
			if (strObj != null) {
				SerializeString(id, strObj);
				return;
			}

			Type tObj = obj as Type;
			if (tObj != null) {
				if (ExtensionAttribute.IsExtension(tObj)) {
					//This should never happen (a missing type is found in the document, not an extension),
					//but we check it anyway to be safe (there are several paths to this method, and we may miss some).
					throw new MissingComponentException(Localization.Format("The type {0} is marked as an extension " +
						"and such a type object must not occur in the serialized document", tObj.FullName));
				}

				// Written as a TypeObject under the Type object's own id, not through
				// SerializeTypeInfo. Its id therefore comes from the Type instance and not from
				// the cached description.
				SerializedTypeInfo typeInfo = BuildTypeInfo(tObj);
				SerializeTypeInfoObject(id, typeInfo, true);
				return;
			}

			SerializeObject(id, obj, objType);
		}

		/// <summary>
		/// Covers three cases: the String.Empty instance itself gets IsEmpty true, any other
		/// zero-length instance gets IsEmpty false, and every other string gets an encoded Value.
		/// IsInterned is added when the intern pool holds the string; for example, a string literal
		/// "abc" gets IsInterned true plus its Value.
		/// </summary>
		private void SerializeString(long id, string strObj) {
			xmlWriter.WriteStartElement("String");
			xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));

			if ((object)strObj == (object)String.Empty) { //important to not use string equals because we want to remember the instance.
				xmlWriter.WriteAttributeString("IsEmpty", XmlConvert.ToString(true));
			} else {
				if (string.IsInterned(strObj) != null) {
					xmlWriter.WriteAttributeString("IsInterned", XmlConvert.ToString(true));
				}

				if (strObj.Length == 0) {
					xmlWriter.WriteAttributeString("IsEmpty", XmlConvert.ToString(false));
				} else {
					xmlWriter.WriteAttributeString("Value", XmlStringConvert.Encode(strObj));
				}
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Takes the element type and description from the UnknownObjectArray when it is one
		/// (UnknownEnum or UnknownObject as element type), otherwise from the CLR array type. A
		/// rank-1 array stores its bounds as attributes and its elements in order. A higher-rank
		/// array lists each dimension's lower bound and length, then its elements by index.
		/// </summary>
		private void SerializeArray(long id, object obj, Type objType, bool nonOwningReferenceArrayFlag) {
			Array? arr = null;

			// The actual type used to describe the serialized unknown array
			SerializedTypeInfo? typeInfo = null;

			// A type object representing the unknown elements themselves
			Type? elemType = null;

			UnknownObjectArray unknownObjectArray;
			if (obj is UnknownObjectArray) {
				unknownObjectArray = (UnknownObjectArray)obj;
				arr = unknownObjectArray.Array;
				typeInfo = unknownObjectArray.TypeInfo;
				if (unknownObjectArray.HoldsEnums) {
					elemType = typeof(UnknownEnum);
				} else if (unknownObjectArray.HoldsObjects) {
					elemType = typeof(UnknownObject);
				}
			} else {
				arr = (Array)obj;
				elemType = objType.GetElementType();
				typeInfo = BuildTypeInfo(elemType);

				if (ExtensionAttribute.IsExtension(elemType)) {
					//This should never happen (a missing type is found in the document, not an extension or user type),
					//but we check it anyway to be safe (there are several paths to this method, and we may miss some).
					throw new MissingComponentException(Localization.Format("The type {0} is marked as an extension and there must not " +
						"be any array with the type as its element type.", elemType.FullName));
				}
			}

			int lowerBoundArr;
			int lengthArr;

			// All arrays are classes and thus serialized as reference types.

			if (arr.Rank == 1) {
				xmlWriter.WriteStartElement("Array");
				xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
				lowerBoundArr = arr.GetLowerBound(0);
				lengthArr = arr.GetLength(0);
				xmlWriter.WriteAttributeString("LowerBound", XmlConvert.ToString(lowerBoundArr));
				xmlWriter.WriteAttributeString("Length", XmlConvert.ToString(lengthArr));
				SerializeTypeInfo("Type", typeInfo!, true);
				SerializeArrayElements(arr, lowerBoundArr, lengthArr, elemType!, nonOwningReferenceArrayFlag);
				xmlWriter.WriteEndElement();
			} else {
				xmlWriter.WriteStartElement("MultiDimensionalArray");
				xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
				SerializeTypeInfo("Type", typeInfo!, true);

				// Dimensions
				xmlWriter.WriteStartElement("Dimensions");
				for (int dim = 0; dim < arr.Rank; dim++) {
					xmlWriter.WriteStartElement("Dimension");
					xmlWriter.WriteAttributeString("LowerBound", XmlConvert.ToString(arr.GetLowerBound(dim)));
					xmlWriter.WriteAttributeString("Length", XmlConvert.ToString(arr.GetLength(dim)));
					xmlWriter.WriteEndElement(); // </Dimension>
				}
				xmlWriter.WriteEndElement(); // </Dimensions>

				// Elements
				xmlWriter.WriteStartElement("Elements");
				// One buffer serves every element; each recursion level overwrites only its own
				// slot.
				long[] indices = new long[arr.Rank];
				SerializeMultiDimensionalArrayElements(arr, elemType!, 0, indices, nonOwningReferenceArrayFlag);
				xmlWriter.WriteEndElement(); // </Elements>

				xmlWriter.WriteEndElement(); // </MultiDimensionalArray>
			}
		}

		/// <summary>
		/// Primitive elements are joined into one comma-separated text node instead of child
		/// elements; for example, an int array {3, 4, 5} gives "3,4,5". Other elements become child
		/// values, each with an ArrayReferenceInfo that carries its absolute index. A failure is
		/// wrapped, tagged with that index and rethrown.
		/// </summary>
		private void SerializeArrayElements(Array arr, int lowerBound, int length, Type elementType, bool nonOwningReferenceArrayFlag) {
			xmlWriter.WriteStartElement("Elements");

			StringBuilder/*?*/ serializedValues = null;

			for (int i = 0; i < length; ++i) {
				object/*?*/ obj = arr.GetValue(lowerBound + i);

				try {
					ReferenceInfo referenceInfo = new ArrayReferenceInfo(elementType, lowerBound + i);
					if (elementType.IsPrimitive) {
						string? serializedValue = null;
						// The comma goes before every value except the first.
						if (serializedValues == null) {
							serializedValues = new StringBuilder();
						} else {
							serializedValues.Append(',');
						}

						if (obj is bool) {
							serializedValue = XmlConvert.ToString((bool)obj);
						} else if (obj is byte) {
							serializedValue = XmlConvert.ToString((byte)obj);
						} else if (obj is sbyte) {
							serializedValue = XmlConvert.ToString((sbyte)obj);
						} else if (obj is short) {
							serializedValue = XmlConvert.ToString((short)obj);
						} else if (obj is ushort) {
							serializedValue = XmlConvert.ToString((ushort)obj);
						} else if (obj is int) {
							serializedValue = XmlConvert.ToString((int)obj);
						} else if (obj is uint) {
							serializedValue = XmlConvert.ToString((uint)obj);
						} else if (obj is long) {
							serializedValue = XmlConvert.ToString((long)obj);
						} else if (obj is ulong) {
							serializedValue = XmlConvert.ToString((ulong)obj);
						} else if (obj is nint) {
							serializedValue = XmlConvert.ToString((nint)obj);
						} else if (obj is double) {
							serializedValue = XmlConvert.ToString((double)obj);
						} else if (obj is float) {
							serializedValue = XmlConvert.ToString((float)obj);
						} else if (obj is char) {
							// A comma char would clash with the separator, so it is written as
							// ".."; other chars use their XmlConvert form.
							if ((char)obj == ',') {
								serializedValue = "..";
							} else {
								serializedValue = XmlConvert.ToString((char)obj); ;
							}
						}

						serializedValues.Append(serializedValue);
					} else {
						// For a non-owning array, each element is wrapped as a NonOwningReference
						// unless the pruner prunes it; without a pruner, every element is wrapped.
						bool elementNonOwning = nonOwningReferenceArrayFlag;
						if (elementNonOwning) {
							Debug.Assert(!elementType.IsValueType);
							elementNonOwning = pruner == null || !pruner.ShallPrune(obj!);
						}
						if (elementNonOwning) {
							SerializeValue(new NonOwningReference((DocumentNode)obj!, elementType), referenceInfo);
						} else {
							SerializeValue(obj, referenceInfo);
						}
					}
				} catch (CanceledException) {
					throw;
				} catch (Exception e) {
					SerException serializedException = SerException.TurnIntoSerException(e);
					// Invariant culture text of the absolute index; for example, lower bound 1 at
					// position 2 gives "3".
					serializedException.AddArrayIndex((lowerBound + i).ToString(CultureInfo.InvariantCulture));
					throw serializedException;
				}
			}

			// Stays null when no primitive element was written, for example at length 0, so the
			// Elements element is left empty.
			if (serializedValues != null) {
				xmlWriter.WriteString(serializedValues.ToString());
			}

			xmlWriter.WriteEndElement(); // </Elements>
		}

		// The serialization is done recursively over the number of dimensions of the array,
		// and when at the last dimension of the array, all elements of the last dimension
		// are serialized.
		private void SerializeMultiDimensionalArrayElements(Array arr, Type elemType, int dimension,
			long[] indices, bool nonOwningReferenceArrayFlag) {

			// Upper bounds are inclusive and the last index changes fastest. For example, a 2x3
			// array with zero lower bounds visits (0,0), (0,1), (0,2), (1,0) and so on.
			for (long i = arr.GetLowerBound(dimension); i <= arr.GetUpperBound(dimension); i++) {
				indices[dimension] = i;
				if (dimension == indices.Length - 1) {
					SerializeMultiDimensionalArrayElement(arr, elemType, indices, nonOwningReferenceArrayFlag);
				} else {
					SerializeMultiDimensionalArrayElements(arr, elemType, dimension + 1, indices, nonOwningReferenceArrayFlag);
				}
			}

		}

		/// <summary>
		/// Null elements are skipped, so no IndexedElement is written for them. The key joins the
		/// indices with commas, for example "1,2", and serves both as the Index attribute and as
		/// the tag on a failure.
		/// </summary>
		private void SerializeMultiDimensionalArrayElement(Array arr, Type elemType,
			long[] indices, bool nonOwningReferenceArrayFlag) {

			object? obj = arr.GetValue(indices);

			if (obj == null) {
				return;
			}

			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < indices.Length; i++) {
				if (i > 0) {
					builder.Append(",");
				}
				builder.Append(indices[i]);
			}
			string/*!*/ indicesKey = builder.ToString();

			xmlWriter.WriteStartElement("IndexedElement");
			xmlWriter.WriteAttributeString("Index", indicesKey);

			try {
				ReferenceInfo referenceInfo = new MultiDimensionalArrayReferenceInfo(elemType, indicesKey);
				if (nonOwningReferenceArrayFlag) {
					// Changes only this call's copy of the flag, so the next element starts again
					// from the caller's value.
					nonOwningReferenceArrayFlag = pruner == null || !pruner.ShallPrune(obj);
				}
				if (nonOwningReferenceArrayFlag) {
					SerializeValue(new NonOwningReference((DocumentNode)obj, elemType), referenceInfo);
				} else {
					SerializeValue(obj, referenceInfo);
				}
			} catch (CanceledException) {
				throw;
			} catch (Exception e) {
				SerException serializedException = SerException.TurnIntoSerException(e);
				serializedException.AddArrayIndex(indicesKey);
				throw serializedException;
			}

			xmlWriter.WriteEndElement();
		}

		//special case. This is a lightweight serialization of a System.Type instance in an object graph
		private void SerializeType(string xmlTypeElementTag, Type tObj, bool contextRequiresSerializability) {
			// Going through BuildTypeInfo returns the cached description, so a repeated type
			// becomes a TypeRef.
			SerializedTypeInfo typeInfo = BuildTypeInfo(tObj);
			SerializeTypeInfo(xmlTypeElementTag, typeInfo, contextRequiresSerializability);
		}

		/// <summary>
		/// Wraps a type description in an element named by the caller. The first use of a
		/// description writes a TypeObject with a fresh id, and later uses write a TypeRef with
		/// that id; this depends on BuildTypeInfo returning the same instance for each Type. When
		/// the caller asks for it, validation against the system type settings runs before anything
		/// is written.
		/// </summary>
		private void SerializeTypeInfo(string xmlTypeElementTag, SerializedTypeInfo typeInfo, bool contextRequiresSerializability) {
			if (contextRequiresSerializability) {
				//throws SerializationException if we should not serialize the type
				typeInfo.ValidateSerializationAllowed(context, systemTypeSerializationSettings);
			}

			xmlWriter.WriteStartElement(xmlTypeElementTag);

			bool firstTime;
			long id = idGenerator.GetId(typeInfo, out firstTime);
			if (firstTime) {
				// type info never encountered before
				if (TraceLogger.IsTraceEnabled(log)) {
					TraceLogger.Trace(log, string.Format(CultureInfo.InvariantCulture, "Serializing Type '{0}'.", typeInfo.FullName));
				}
				SerializeTypeInfoObject(id, typeInfo, contextRequiresSerializability);
			} else {
				xmlWriter.WriteStartElement("TypeRef");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(id));
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes the assembly and full type name. For non-system types it adds the persistence
		/// version, the base type chain and the extension name; for generic types it adds each
		/// argument. Base types inherit the caller's validation choice, while generic arguments are
		/// written without validation.
		/// </summary>
		private void SerializeTypeInfoObject(long id, SerializedTypeInfo typeInfo, bool contextRequiresSerializability) {
			typeInfo.ValidateAssemblyIsKnownInNetFramework();

			xmlWriter.WriteStartElement("TypeObject");
			xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
			xmlWriter.WriteAttributeString("AssemblyName", typeInfo.FullAssemblyName);
			xmlWriter.WriteAttributeString("FullTypeName", typeInfo.FullName);
			NonSystemTypeInfo? nonSystemInfo = typeInfo.NonSystemTypeInfo;
			if (nonSystemInfo != null) {
				xmlWriter.WriteStartElement("NonSystemTypeInfo");

				PersistenceVersionAttribute objectVersion = nonSystemInfo.PersistenceVersion;
				PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();
				// Caps only the major version. For example, object version 3.2 persisted as
				// version 2 is written as 2.2, and a lower major version is kept as it is.
				if (persistingVersion.MajorVersion < objectVersion.MajorVersion) {
					//write no higher major version than the one being persisted
					objectVersion = new PersistenceVersionAttribute(persistingVersion.MajorVersion, objectVersion.MinorVersion);
				}

				xmlWriter.WriteStartElement("PersistenceVersion");
				xmlWriter.WriteAttributeString("Major", XmlConvert.ToString(objectVersion.MajorVersion));
				xmlWriter.WriteAttributeString("Minor", XmlConvert.ToString(objectVersion.MinorVersion));
				xmlWriter.WriteEndElement();
				if (nonSystemInfo.BaseType != null) {
					SerializeTypeInfo("BaseType", nonSystemInfo.BaseType, contextRequiresSerializability);
				}
				if (nonSystemInfo.IsExtension) {
					xmlWriter.WriteStartElement("Extension");
					xmlWriter.WriteAttributeString("Name", nonSystemInfo.ExtensionName!);
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}

			if (typeInfo.BoundType.IsGenericType) {
				xmlWriter.WriteStartElement("GenericTypeInfo");

				xmlWriter.WriteStartElement("GenericArguments");
				foreach (Type genericArg in typeInfo.BoundType.GetGenericArguments()) {
					SerializeType("GenericArgument", genericArg, false);
				}
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}


		/// <summary>
		/// Returns null for null, for example the base of object, and otherwise the cached
		/// description. A type whose originating name does not start with "System" gets a
		/// NonSystemTypeInfo whose base is built recursively, so its chain is cached up to the
		/// first system type. The compatibility table may then replace the name for the persisting
		/// version. The entry is stored after the recursion, so a type's base is always cached
		/// before the type itself.
		/// </summary>
		private SerializedTypeInfo/*?*/ BuildTypeInfo(Type/*?*/ tObj) {
			if (tObj == null) {
				return null;
			}

			if (typeInfoDict!.ContainsKey(tObj)) {
				return typeInfoDict[tObj];
			}

			string originatingAssemblyFullName = TypeSerializationForwarding.GetOriginatingAssemblyFullName(tObj);
			string originatingTypeFullName = TypeSerializationForwarding.GetOriginatingTypeFullName(tObj);

			NonSystemTypeInfo? nonSystemTypeInfo = null;
			// An ordinal prefix test on the originating full name; System.String, for example,
			// counts as a system type and gets no version or base information.
			if (!originatingTypeFullName.StartsWith("System", StringComparison.Ordinal)) {
				PersistenceVersionAttribute persVer = PersistenceVersionAttribute.Get(tObj);
				SerializedTypeInfo baseTypeInfo = BuildTypeInfo(tObj.BaseType)!;
				bool isExtension = ExtensionAttribute.IsExtension(tObj);
				string? extensionName = ExtensionAttribute.ExtensionName(tObj);
				nonSystemTypeInfo = new NonSystemTypeInfo(persVer, baseTypeInfo, isExtension, extensionName);
			}

			originatingTypeFullName = compatibilityTable.LookupFullTypeName(tObj, context.GetPersistingVersion()) ?? originatingTypeFullName;

			SerializedTypeInfo typeInfo = new SerializedTypeInfo(
				originatingAssemblyFullName,
				null!,
				originatingTypeFullName,
				nonSystemTypeInfo,
				tObj,
				false
				);

			typeInfoDict[tObj] = typeInfo;
			return typeInfo;
		}

		/// <summary>
		/// Rebuilds the non-system part with its base passed through RestoreTypeInfoSharing, so
		/// base descriptions share the instances already cached.
		/// </summary>
		private NonSystemTypeInfo? RestoreNonSystemTypeInfoSharing(NonSystemTypeInfo? nonSystemTypeInfo) {
			if (nonSystemTypeInfo == null) {
				return null;
			}

			return new NonSystemTypeInfo(nonSystemTypeInfo.PersistenceVersion, RestoreTypeInfoSharing(nonSystemTypeInfo.BaseType),
				nonSystemTypeInfo.IsExtension, nonSystemTypeInfo.ExtensionName);
		}

		/// <summary>
		/// Maps a description taken from the serialization context onto cached instances, so one
		/// type written twice gives one TypeObject and then TypeRefs. A description bound to a type
		/// and not replaced is rebuilt from that type; any other description is cached by its full
		/// name.
		/// </summary>
		private SerializedTypeInfo? RestoreTypeInfoSharing(SerializedTypeInfo? typeInfo) {
			if (typeInfo == null) {
				return null;
			}

			if (typeInfo.BoundType != null && !typeInfo.Replaced) {
				//this representation can be and was created directly from the type.
				return BuildTypeInfo(typeInfo.BoundType);
			}

			if (missingTypeInfoDict!.ContainsKey(typeInfo.FullName)) {
				return missingTypeInfoDict[typeInfo.FullName];
			}

			SerializedTypeInfo createdType = new SerializedTypeInfo(
				typeInfo.FullAssemblyName,
				typeInfo.UnversionedAssemblyName,
				typeInfo.FullName,
				RestoreNonSystemTypeInfoSharing(typeInfo.NonSystemTypeInfo),
				typeInfo.BoundType,
				typeInfo.Replaced);

			// Stored after the base chain has been restored.
			missingTypeInfoDict[typeInfo.FullName] = createdType;
			return createdType;
		}

		// Look up the Type object by the name, either in the current assembly
		// or look it up by the name as specified in the SerializationInfo
		// object.
		private static Type LookUpType(Type objType, SerializationInfo sInfo) {
			Type type = objType;
			// Resolves the type by "FullTypeName, AssemblyName" when the SerializationInfo names a
			// different type or assembly than the object's; for example, "A.B" in "Lib" is looked
			// up as "A.B, Lib". Type.GetType returns null when nothing is found.
			if (objType.FullName != sInfo.FullTypeName || objType.Module.Assembly.FullName != sInfo.AssemblyName) {
				StringBuilder sb = new StringBuilder(sInfo.FullTypeName.Length + sInfo.AssemblyName.Length + 3);
				sb.Append(sInfo.FullTypeName);
				sb.Append(", ");
				sb.Append(sInfo.AssemblyName);
				type = Type.GetType(sb.ToString())!;
			}
			return type;
		}

		private void SerializeObject(long id, object obj, Type objType) {
			SerializationInfo sInfo = PersistenceManager.GetSerializationInfo(obj, objType, pruner, context);
			SerializedTypeInfo? typeInfo = null;
			Type objectType = LookUpType(objType, sInfo);

			// if it is an extension stand in or an unknown objecttype, we retrieve the
			// data for the type directly from the unknown objecttype
			if (ExtensionStandInAttribute.IsExtensionStandIn(objectType) || obj is UnknownObject) {
				// Here context.Context must be a SerializationContext, otherwise the cast throws.
				SerializationContext serContext = (SerializationContext)context.Context!;
				typeInfo = RestoreTypeInfoSharing(serContext.GetSerializedType(sInfo));
			} else {
				typeInfo = BuildTypeInfo(objectType);
			}

			xmlWriter.WriteStartElement("Object");
			xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
			SerializeTypeInfo("Type", typeInfo!, true);
			SerializeFields(sInfo, objType.Namespace + "." + objType.Name);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Same steps as SerializeObject, for boxed value types reached from
		/// SerializeValueTypeValue. A struct is always written in full; its id only labels the
		/// element.
		/// </summary>
		private void SerializeStruct(object structObject) {
			Type valueType = structObject.GetType();
			SerializationInfo sInfo = PersistenceManager.GetSerializationInfo(structObject, valueType, pruner, context);
			Type structType = LookUpType(valueType, sInfo);

			SerializedTypeInfo typeInfo = BuildTypeInfo(structType)!;

			bool firstTime;

			long id = idGenerator.GetId(structObject, out firstTime);

			xmlWriter.WriteStartElement("Struct");
			xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
			SerializeTypeInfo("Type", typeInfo, true);
			SerializeFields(sInfo, valueType.Namespace + "." + valueType.Name);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes every SerializationInfo entry as a Field, in enumeration order.
		/// </summary>
		private void SerializeFields(SerializationInfo sInfo, string containgObjTypeName) {
			SerializationInfoEnumerator enumerator = sInfo.GetEnumerator();
			
			xmlWriter.WriteStartElement("Fields");
			while (enumerator.MoveNext()) {
				SerializeField(enumerator.Name, enumerator.Value, enumerator.ObjectType, containgObjTypeName);
			}
			xmlWriter.WriteEndElement();
		}

		//name, obj and declaredFieldType come from SerializationInfoEnumerator.Name, .Value and .ObjectType
		private void SerializeField(string name, object/*?*/ obj, Type declaredFieldType, string containingObjTypeName) {
			// Any failure inside the value is tagged with this containing type and field name
			// before it is rethrown.
			xmlWriter.WriteStartElement("Field");
			xmlWriter.WriteAttributeString("Name", name);

			try {
				ReferenceInfo referenceInfo = new FieldReferenceInfo(declaredFieldType, containingObjTypeName, name);
				SerializeValue(obj, referenceInfo);
			} catch (CanceledException) {
				throw;
			} catch (Exception e) {
				SerException serializedException = SerException.TurnIntoSerException(e);
				serializedException.AddField(containingObjTypeName, name);
				throw serializedException;
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Chooses the path by declared type, not runtime type. An UnknownEnum declaration writes
		/// its stored text and recorded type, any other reference type takes the reference path,
		/// and any value type, nullable ones included, is written inline.
		/// </summary>
		private void SerializeValue(object/*?*/ obj, ReferenceInfo referenceInfo) {
			if (referenceInfo.DeclaredType.Equals(typeof(UnknownEnum))) {
				UnknownEnum unknownEnum = (UnknownEnum)obj!;
				xmlWriter.WriteStartElement("Enum");
				xmlWriter.WriteAttributeString("Value", unknownEnum.Value);
				SerializeTypeInfo("Type", unknownEnum.TypeInfo, false);
				xmlWriter.WriteEndElement();
			} else if (!referenceInfo.DeclaredType.IsValueType) { //this check must be after the UnknownEnum check
				SerializeReference(obj, referenceInfo);
			} else { //a value type
				SerializeValueTypeValue(obj, referenceInfo);
			}
		}

		/// <summary>
		/// Null here means a nullable value type with no value, written as an empty NullableNull
		/// element. Enums, the listed primitives, DateTime, TimeSpan and decimal get a Value
		/// attribute; every other value type goes to SerializeStruct.
		/// </summary>
		private void SerializeValueTypeValue(object obj, ReferenceInfo referenceInfo = null!) {
			if (obj == null) {
				xmlWriter.WriteStartElement("NullableNull");
				xmlWriter.WriteEndElement();
				return;
			}

			if (obj is Enum) {

				xmlWriter.WriteStartElement("Enum");
				string/*?*/ serializedValue = obj.ToString();

				// Version conversion runs only when saving for persistence and the declared type
				// is itself an enum, not a Nullable of one; the null check allows for the default
				// argument.
				if (referenceInfo is object && referenceInfo.DeclaredType.BaseType == typeof(Enum) && context.IsPersistenceSerialization()) {
					Type enumType = referenceInfo.DeclaredType;
					PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();

					//this is to avoid a parsing from one version to a format used in a lower version
					serializedValue = EnumVersionConvert(enumType, persistingVersion, obj.ToString());
				}

				xmlWriter.WriteAttributeString("Value", serializedValue);
				SerializeType("Type", obj.GetType(), true);
				xmlWriter.WriteEndElement();
			} else if (obj is bool) {
				xmlWriter.WriteStartElement("Bool");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((bool)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is byte) {
				xmlWriter.WriteStartElement("Byte");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((byte)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is char) {
				xmlWriter.WriteStartElement("Char");
				// A char is stored as its UTF-16 code number; for example, 'A' becomes 65.
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(Convert.ToUInt16(obj, CultureInfo.InvariantCulture)));
				xmlWriter.WriteEndElement();
			} else if (obj is DateTime) {
				xmlWriter.WriteStartElement("DateTime");
				// RoundtripKind keeps the DateTime kind (Utc, Local or Unspecified) in the text.
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((DateTime)obj, XmlDateTimeSerializationMode.RoundtripKind));
				xmlWriter.WriteEndElement();
			} else if (obj is TimeSpan) {
				xmlWriter.WriteStartElement("TimeSpan");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((TimeSpan)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is decimal) {
				xmlWriter.WriteStartElement("Decimal");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((decimal)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is double) {
				xmlWriter.WriteStartElement("Double");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((double)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is float) {
				xmlWriter.WriteStartElement("Float");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((float)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is short) {
				xmlWriter.WriteStartElement("Short");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((short)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is int) {
				xmlWriter.WriteStartElement("Int");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((int)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is long) {
				xmlWriter.WriteStartElement("Long");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((long)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is sbyte) {
				xmlWriter.WriteStartElement("SByte");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((sbyte)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is ushort) {
				xmlWriter.WriteStartElement("UShort");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((ushort)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is uint) {
				xmlWriter.WriteStartElement("UInt");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((uint)obj));
				xmlWriter.WriteEndElement();
			} else if (obj is ulong) {
				xmlWriter.WriteStartElement("ULong");
				xmlWriter.WriteAttributeString("Value", XmlConvert.ToString((ulong)obj));
				xmlWriter.WriteEndElement();
			} else {
				SerializeStruct(obj);
			}
		}

		/// <summary>
		/// Converts enum text for the persisting version, where a null version counts as 0.0. If
		/// that version equals the enum's own version, the value is normalised by parsing and
		/// printing. Otherwise the first EnumVersionMapAttribute whose MapToValue text equals the
		/// value and whose FromVersion is greater than the persisting version supplies
		/// MapFromValue; with no match, the value is normalised as before. A Flags enum that has
		/// any map attribute is rejected.
		/// </summary>
		private static string EnumVersionConvert(Type type, PersistenceVersionAttribute persistingVersion, string valueIn) {
			PersistenceVersionAttribute objectVersion = PersistenceVersionAttribute.Get(type);

			if (persistingVersion == null) {
				persistingVersion = new PersistenceVersionAttribute(0, 0);
			}

			if (persistingVersion.Equals(objectVersion)) {
				return Enum.Parse(type, valueIn).ToString();
			}

			Attribute[] a = (Attribute[])type.GetCustomAttributes(typeof(EnumVersionMapAttribute), false);

			if (a.Length != 0 && type.GetCustomAttributes(typeof(FlagsAttribute), false).Length != 0) {
				throw new InvalidOperationException("Attempts to serialize a FlagsEnum with a version map attribute. " +
					"This has not been implemented.");
			}

			EnumVersionMapAttribute? v = null;
			// For example, an enum at version 2.0 persisted as 1.0, with value "Circle" and a map
			// whose MapToValue is Circle, FromVersion 2.0 and MapFromValue "Round", is written as
			// "Round".
			foreach (EnumVersionMapAttribute va in a) {
				if (va.MapToValue.ToString() == valueIn && va.FromVersion.IsGreaterThan(persistingVersion)) {
					v = va;
					break;
				}
			}

			if (v != null) {
				return v.MapFromValue;
			}
			return Enum.Parse(type, valueIn).ToString();
		}
		}
}
