/*
 * Keeps an in-memory registry of preference objects, grouped by class name and object name, and
 * sends every add, change and removal through a pending diff that the internal preference manager
 * persists. Objects come from two cache files at startup, from callers through Add, and as one
 * application default per class through AddApplicationDefault; application defaults live in
 * separate maps and are never written to the diff. Lookups fall back from a named object to the
 * class's object marked IsDefault and then to its application default. Every public and internal
 * member that reads or changes the maps runs its work inside ExecuteDedicatedThreadOperation, and
 * the private helpers assume they are already inside such a call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Service used to manage preference objects.
	/// </summary>
	[ApiVersion("2.0")]
	public class PreferenceObjectService : DedicatedThreadService
	{
		/// <summary>
		/// Supplies the synchronisation token and persists the diff in SaveDiff.
		/// </summary>
		private readonly InternalPreferenceManager internalPreferenceManager;
		/// <summary>
		/// Class name to (object name to PreferenceObject&lt;T&gt; stored as object); the T of a
		/// class is enforced only by casts at read time.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, object>> objectMap = new Dictionary<string, Dictionary<string, object>>();
		/// <summary>
		/// Class name to that class's single application default object, which is never also placed
		/// in objectMap.
		/// </summary>
		private readonly Dictionary<string, object> applicationDefaultMap = new Dictionary<string, object>();
		/// <summary>
		/// Class name to the application default's object name, kept alongside
		/// applicationDefaultMap so names can be read without casting.
		/// </summary>
		private readonly Dictionary<string, string> applicationDefaultNameMap = new Dictionary<string, string>();
		/// <summary>
		/// Class name to the type argument given to AddApplicationDefault; classes loaded only from
		/// the caches have no entry here.
		/// </summary>
		private readonly Dictionary<string, Type> classTypeMap = new Dictionary<string, Type>();
		/// <summary>
		/// Pending changes, filled by Add, ApplyChanges, Remove and value-change events, and
		/// emptied by SaveDiff.
		/// </summary>
		private readonly PreferenceClassCacheDiff diff = new PreferenceClassCacheDiff();

		/// <summary>
		/// The base service receives the manager's token, so this service and the manager share one
		/// synchronisation token.
		/// </summary>
		internal PreferenceObjectService(InternalPreferenceManager internalPreferenceManager) : base(internalPreferenceManager.ThreadSynchronisationToken)
		{
			Robustness.ValidateArgumentNotNull("internalPreferenceManager", internalPreferenceManager);
			this.internalPreferenceManager = internalPreferenceManager;
		}

		/// <summary>
		/// Exports a preference object to file.
		/// </summary>
		/// <param name="filePath">The path to the file where the preference will be saved.</param>
		/// <param name="preferenceClassName">The name of the preference class.</param>
		/// <param name="preferenceObjectName">The name of the preference object.</param>
		/// <param name="preferenceObjectValue">The preference object value.</param>
		[ApiVersion("2.0")]
		public static void ExportPreferenceObject<T>(string filePath, string preferenceClassName, string preferenceObjectName, T preferenceObjectValue)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);
			Robustness.ValidateArgumentNotNullOrEmptyString("preferenceClassName", preferenceClassName);
			Robustness.ValidateArgumentNotNullOrEmptyString("preferenceObjectName", preferenceObjectName);
			Robustness.ValidateArgumentNotNull("preferenceObjectValue", preferenceObjectValue);
			PreferenceObjectInfo pref = new PreferenceObjectInfo(new PreferenceObjectClassInfo(preferenceClassName, typeof(T)), preferenceObjectName, false, preferenceObjectValue);
			SaveObjectToFile(filePath, pref);
		}

		/// <summary>
		/// Returns the name of the default preference object for a preference class.
		/// </summary>
		/// <param name="preferenceClassName">The name of the preference class.</param>
		/// <returns>The name of the default preference object if it exist. Otherwise an empty string.</returns>
		/// <exception cref="ArgumentException"><paramref name="preferenceClassName"/> does not exist.</exception>
		/// <exception cref="InvalidOperationException">There is more than one default object set.</exception>
		[ApiVersion("2.0")]
		public string GetDefaultObjectName<T>(string preferenceClassName)
		{
			return ExecuteDedicatedThreadOperation(delegate
			{
				string preferenceObjectName = string.Empty;

				try
				{			
					PreferenceObject<T> preferenceObject = GetObjectMarkedAsDefault<T>(preferenceClassName);
					if (preferenceObject != null)
					{
						preferenceObjectName = preferenceObject.Id.Name;
					}
				}
				catch (InvalidOperationException)
				{
				}
				if (string.IsNullOrEmpty(preferenceObjectName))
				{
					PreferenceObject<T> applicationDefaultPrefObject = GetObjectMarkedAsApplicationDefault<T>(preferenceClassName);
					if (applicationDefaultPrefObject != null)
					{
						preferenceObjectName = applicationDefaultPrefObject.Id.Name;
					}
				}

				return preferenceObjectName;
			});
		}

		/// <summary>
		/// Loads the GlobalAndGroup cache before the User cache, so a user entry whose class and
		/// name already came from the group cache is rejected by AddToMap and skipped.
		/// </summary>
		internal void InitializeWithLocalCache()
		{
			DedicatedThreadAccessible.ExecuteWithThreadSynchronisationToken(this.ThreadSynchronisationToken, delegate
			{
				this.ExecuteDedicatedThreadOperation(delegate
				{
					// Entries from this cache become read-only objects in InitializeWithCache.
					PreferenceClassCache globalAndGroupCache = this.internalPreferenceManager.GetPreferenceClassCacheFromFile(PreferenceObjectCacheType.GlobalAndGroup);

					PreferenceClassCache userCache = this.internalPreferenceManager.GetPreferenceClassCacheFromFile(PreferenceObjectCacheType.User);

					this.InitializeWithCache(globalAndGroupCache, userCache);
				});
			});
		}

		[DoNotUseOutsideAssembly]
		internal void InitializeWithCache(PreferenceClassCache groupCache, PreferenceClassCache userCache)
		{
			this.ExecuteDedicatedThreadOperation(delegate
			{
				// Group entries are created read-only, so Remove and ApplyChanges reject them with
				// NotSupportedException.
				foreach (PreferenceClassCacheClass item in groupCache.classes)
				{
					foreach (PreferenceClassCacheEntry entry in item.entries)
					{
						this.CreateAndAddPrefObject(entry, item.argumentType, true);
					}
				}
				// User entries are created writable.
				foreach (PreferenceClassCacheClass item in userCache.classes)
				{
					foreach (PreferenceClassCacheEntry entry in item.entries)
					{
						this.CreateAndAddPrefObject(entry, item.argumentType, false);
					}
				}
			});
		}

		[DoNotUseOutsideAssembly]
		internal IList<string> AllClasses
		{
			get
			{
                // Lists only classes that have an application default; classes known only from the
                // caches or from Add are not included.
                return ExecuteDedicatedThreadOperation(delegate { return new List<string>(applicationDefaultMap.Keys); });
			}
		}

		[DoNotUseOutsideAssembly]
		internal Type GetClassType(string preferenceClassName)
		{
            return ExecuteDedicatedThreadOperation(delegate
            {
                // Returns null rather than throwing for a class that never got an application
                // default.
                if (this.classTypeMap.ContainsKey(preferenceClassName))
                {
                    return this.classTypeMap[preferenceClassName];
                }
                return null;
            });
		}

		[DoNotUseOutsideAssembly]
		internal string GetApplicationDefaultObjectName(string prefClass)
		{
			return ExecuteDedicatedThreadOperation(delegate
			{
				string prefObj;
				// An unknown class gives an empty string, not an exception.
				if (!applicationDefaultNameMap.TryGetValue(prefClass, out prefObj))
				{
					prefObj = string.Empty;
				}

				return prefObj;
			});
		}

		/// <summary>
		/// FileMode.Create replaces an existing file at the path or creates a new one, and the
		/// stream is closed even if serialization throws.
		/// </summary>
		private static void SaveObjectToFile(string fileName, object obj)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				// Marks the serialization as persistence to XmlFormatter; the SerializationContext
				// is built with all three arguments null.
				StreamingContext streamingContext = new StreamingContext(StreamingContextStates.Persistence, new SerializationContext(null, null, null));
				XmlFormatter.Serialize(fs, obj, streamingContext, null, null, null);
			}
		}

		/// <summary>
		/// Builds a PreferenceObject of the cached argument type through reflection and registers
		/// it, silently dropping the entry on any of the three caught exceptions.
		/// </summary>
		private void CreateAndAddPrefObject(PreferenceClassCacheEntry entry, Type argType, bool readOnly)
		{
			try
			{
				// Closes PreferenceObject<> over the cached type at run time, since the type is
				// only known from the cache.
				Type constructedPrefObjectType = typeof(PreferenceObject<>).MakeGenericType(new Type[] { argType });

				// The argument order (id, value, readOnly, isDefault) must match a constructor of
				// PreferenceObject; the NonPublic flag lets a non-public constructor be picked.
				// With no match, MissingMethodException skips the entry.
				object[] args = new object[] { entry.id, entry.value, readOnly, entry.isDefault };
                // An InvalidOperationException from AddToMap for a duplicate name lands in the
                // catch below, so the first entry with that name is kept.
                AddToMap(entry.id.ClassName, entry.id.Name, Activator.CreateInstance(constructedPrefObjectType,
								System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, args, System.Globalization.CultureInfo.CurrentCulture));
			}
			catch (ArgumentException)
			{
				// This shouldn't happen.
			}
			catch (InvalidOperationException)
			{
				// This shouldn't happen.
			}
			catch (MissingMethodException)
			{
				// This probably means something is wrong with the cache, don't add object.
			}
		}

		/// <summary>
		/// Returns the one object in the class whose IsDefault is true, null when there is none,
		/// and throws InvalidOperationException when there are several.
		/// </summary>
		private PreferenceObject<T> GetObjectMarkedAsDefault<T>(string prefClass)
		{
			Dictionary<string, object> objectsOfSameType;
			if (!this.objectMap.TryGetValue(prefClass, out objectsOfSameType))
			{
				return null;
			}
				
			Func<KeyValuePair<string, object>, bool> compare = delegate(KeyValuePair<string, object> keyValPair) 
													 		   {
														 		   // Objects stored with another type argument fail the
														 		   // cast and are not counted, so only same-typed
														 		   // defaults are compared.
														 		   PreferenceObject<T> tmp = keyValPair.Value as PreferenceObject<T>;
														 		   return tmp != null && tmp.IsDefault;
													 		   };

			// Example: objects Metric (IsDefault) and Imperial give a one-item list and Metric is
			// returned; if both were IsDefault the count of 2 throws.
			List<KeyValuePair<string, object>> resultList = new List<KeyValuePair<string, object>>(objectsOfSameType.Where(compare));
			if (resultList.Count > 1)
			{
				throw new InvalidOperationException(Localization.Format("The Preference class {0} has more than one default object defined.", prefClass));
			}
			else if (resultList.Count == 1)
			{
				return resultList[0].Value as PreferenceObject<T>;
			}

			return null;
		}

		private PreferenceObject<T> GetObjectMarkedAsApplicationDefault<T>(string prefClass)
		{
			object obj;
			if (!this.applicationDefaultMap.TryGetValue(prefClass, out obj))
			{
				return null;
			}
			// Returns null both when no application default exists and when it was registered with
			// another type argument.
			return obj as PreferenceObject<T>;
		}

		/// <summary>
		/// A default chosen by IsDefault wins over the application default;
		/// InvalidOperationException for several defaults is passed on to the caller.
		/// </summary>
		private PreferenceObject<T> GetDefaultObject<T>(string prefClass)
		{
			PreferenceObject<T> obj = GetObjectMarkedAsDefault<T>(prefClass);
			if (obj != null)
			{
				return obj;
			}
			obj = GetObjectMarkedAsApplicationDefault<T>(prefClass);
			if (obj != null)
			{
				return obj;
			}
			return null;
		}

		/// <summary>
		/// Creates the inner dictionary for a new class on first use, so objectMap never needs
		/// classes declared up front.
		/// </summary>
		private void AddToMap(string className, string objectName, object value)
		{
			Dictionary<string, object> valuesForClass;
			if (!objectMap.TryGetValue(className, out valuesForClass))
			{
				valuesForClass = new Dictionary<string, object>();
				objectMap.Add(className, valuesForClass);
			}
			// Duplicate names throw InvalidOperationException here, which CreateAndAddPrefObject
			// relies on to skip duplicate cache entries.
			if (valuesForClass.ContainsKey(objectName))
			{
				throw new InvalidOperationException(Localization.Format("Preference object {0} already exists.", objectName));
			}
			valuesForClass.Add(objectName, value);
		}

		/// <summary>
		/// Records the object's current value in the diff but does not call SaveDiff, so the change
		/// stays pending until the next Add, ApplyChanges or Remove flushes the diff.
		/// </summary>
		private void PrefObjectValueChanged<T>(object sender, PreferenceObjectValueChangedEventArgs<T> e)
		{
			Dictionary<string, object> valuesForClass;
			// Application defaults are not in objectMap, so events from them return here or at the
			// name lookup below unless an objectMap entry has the same class and name.
			if (!objectMap.TryGetValue(e.Id.ClassName, out valuesForClass))
			{
				return;
			}
			object obj;
			if (valuesForClass.TryGetValue(e.Id.Name, out obj))
			{
				PreferenceObject<T> prefObj = obj as PreferenceObject<T>;
				// Throws ArgumentException if the registered object under this id has a different
				// type argument from the event.
				ValidateCastedType(typeof(T), obj, prefObj);
				diff.Add(prefObj.Id, prefObj.Value, typeof(T), prefObj.IsDefault);
			}
		}

		private void ValidateClassDefined(string prefClass)
		{
			// A class counts as defined if it holds any objects or has an application default.
			if (!objectMap.ContainsKey(prefClass) && !applicationDefaultMap.ContainsKey(prefClass))
			{
				throw new ArgumentException(Localization.Format("Preference class {0} is not defined.", prefClass));
			}
		}

		/// <summary>
		/// Throws ArgumentException when a cast produced null; the message shows the stored
		/// object's single generic argument first (empty when it has none) and the requested type
		/// second.
		/// </summary>
		private static void ValidateCastedType(Type type, object obj, object resultObj)
		{
			// The callers pass the result of an "as" cast, so null here means the stored object is
			// of another type.
			if (resultObj == null)
			{
				string prefObjType = string.Empty;
				Type t = obj.GetType();
				if (t.IsGenericType)
				{
					Type[] args = t.GetGenericArguments();
					if (args.Length == 1)
					{
						prefObjType = args[0].ToString();
					}
				}
				throw new ArgumentException(Localization.Format("Preference object type should be {0} but is {1}.", prefObjType, type));
			}
		}

		private void SaveDiff()
		{
			// Clear runs only after the store call returns, so if storing throws the pending
			// changes remain in the diff.
			internalPreferenceManager.StorePreferenceObjectDiffAndCacheAndUpdateServer(diff);
            diff.Clear();
		}

		/// <summary>
		/// Keeps at most one IsDefault object and one application default per class, judged among
		/// objects of the same type argument.
		/// </summary>
		private void ValidateAddObjectForDefaultRules<T>(PreferenceObject<T> prefObject)
		{
			if (prefObject.IsDefault && GetObjectMarkedAsDefault<T>(prefObject.Id.ClassName) != null)
			{
				throw new InvalidOperationException(Localization.Format("Preference object default is already defined for class {0}.", prefObject.Id.ClassName));
			}
			else if (prefObject.IsApplicationDefault && GetObjectMarkedAsApplicationDefault<T>(prefObject.Id.ClassName) != null)
			{
				throw new InvalidOperationException(Localization.Format("Preference object application default is already defined for class {0}.", prefObject.Id.ClassName));
			}
		}

		/// <summary>
		/// Adds a PreferenceObject. Used when defining your own preference objects.
		/// </summary>
		/// <typeparam name="T">The type of the argument the preference object represents.</typeparam>
		/// <param name="preferenceObject">The preference object to add.</param>
		[ApiVersion("2.0")]
		public void Add<T>(PreferenceObject<T> preferenceObject)
		{
			Robustness.ValidateArgumentNotNull("preferenceObject", preferenceObject);
			ExecuteDedicatedThreadOperation(delegate
			{
				// Runs before the class is checked, so a second IsDefault object is rejected with
				// InvalidOperationException even when its name is new.
				ValidateAddObjectForDefaultRules(preferenceObject);
				Dictionary<string, object> valuesForClass;
				if (objectMap.TryGetValue(preferenceObject.Id.ClassName, out valuesForClass))
				{
					// Checking the first stored object is enough because every object added to a
					// class passes this same check, keeping the class to one type argument.
					if (valuesForClass.Count > 0)
					{
						using (IEnumerator<string> en = valuesForClass.Keys.GetEnumerator())
						{
							en.MoveNext();
							object obj = valuesForClass[en.Current];
							PreferenceObject<T> prefObj = obj as PreferenceObject<T>;
							ValidateCastedType(typeof(T), obj, prefObj);
						}
					}
					// Rejects duplicate names with ArgumentException before AddToMap would raise
					// its InvalidOperationException; names used only by the application default
					// are not checked.
					if (valuesForClass.ContainsKey(preferenceObject.Id.Name))
					{
						throw new ArgumentException(Localization.Format("Preference object {0} already exists.", preferenceObject.Id.Name));
					}
				}

				AddToMap(preferenceObject.Id.ClassName, preferenceObject.Id.Name, preferenceObject);
				// Later value changes on this instance are recorded in the diff through
				// PrefObjectValueChanged.
				preferenceObject.ValueChanged += PrefObjectValueChanged;
				// The new object is written through immediately, unlike value-change events, which
				// wait for a flush.
				diff.Add(preferenceObject.Id, preferenceObject.Value, typeof(T), preferenceObject.IsDefault);
				SaveDiff();
			});
		}

		/// <summary>
		/// Stores changes in a preference object persistently. If this is not called, changes to the preference object will not be saved when the Dxp is shut down.
		/// </summary>
		/// <param name="preferenceObject">The updated preference object to save.</param>
		[ApiVersion("2.0")]
		public void ApplyChanges<T>(PreferenceObject<T> preferenceObject)
		{
			Robustness.ValidateArgumentNotNull("preferenceObject", preferenceObject);
			ExecuteDedicatedThreadOperation(delegate
			{
				// Only registered, writable objects that are neither IsDefault nor application
				// defaults reach the diff.
				if (preferenceObject.IsDefault || preferenceObject.IsApplicationDefault)
				{
					throw new NotSupportedException("Default preference objects may not be saved.");
				}
				if (preferenceObject.IsReadOnly)
				{
					throw new NotSupportedException("Read-only preference objects may not be saved.");
				}
				Dictionary<string, object> valuesForClass;
				// Only presence of the name is checked; the value written is taken from the
				// instance passed in, not from the registered one.
				if (!objectMap.TryGetValue(preferenceObject.Id.ClassName, out valuesForClass))
				{
					throw new ArgumentException(Localization.FormatInvariant("No preference class {0} was found.", preferenceObject.Id.ClassName));
				}
				object obj;
				if (!valuesForClass.TryGetValue(preferenceObject.Id.Name, out obj))
				{
					throw new ArgumentException("Cannot save changes to an object that has not been registered.");
				}
				// Example: an object Metric changed from "cm" to "mm" puts Metric with "mm" into
				// the diff, and SaveDiff persists it and clears the diff.
				diff.Add(preferenceObject.Id, preferenceObject.Value, typeof(T), preferenceObject.IsDefault);
				SaveDiff();
			});
		}

		/// <summary>
		/// Removes a preference object from a preference class.
		/// </summary>
		/// <param name="preferenceObject">The preference object to remove.</param>
		/// <returns><code>True</code> if the preference object was successfully removed; otherwise, <code>false</code>.</returns>
		[ApiVersion("2.0")]
		public bool Remove<T>(PreferenceObject<T> preferenceObject)
		{
			Robustness.ValidateArgumentNotNull("preferenceObject", preferenceObject);
			return ExecuteDedicatedThreadOperation(delegate
			{
				// Throws ArgumentException for an unknown class before the read-only check.
				ValidateClassDefined(preferenceObject.Id.ClassName);
				if (preferenceObject.IsReadOnly)
				{
					throw new NotSupportedException(Localization.Format("Preference object {0} is read only.", preferenceObject.Id.Name));
				}

				// A class that is defined only by its application default has no objectMap entry,
				// so removal returns false without touching the diff.
				if (!objectMap.TryGetValue(preferenceObject.Id.ClassName, out _))
				{
					return false;
				}

                // A null value in the diff stands for the removal and is saved before the
                // in-memory entry is dropped.
                diff.Add(preferenceObject.Id, null, typeof(T), preferenceObject.IsDefault);
                SaveDiff();
                // The result comes from Dictionary.Remove, so it is false when the name was not in
                // the class.
                return objectMap[preferenceObject.Id.ClassName].Remove(preferenceObject.Id.Name);
			});
		}

		/// <summary>
		/// Returns true if a preference object with this id exists.
		/// </summary>
		/// <param name="objectId">Preference object id.</param>
		/// <returns><code>True</code> if the preference object exists; otherwise <code>false</code>.</returns>
		[ApiVersion("2.0")]
		public bool Exists(PreferenceObjectIdentifier objectId)
		{
			Robustness.ValidateArgumentNotNull("objectId", objectId);
			return ExecuteDedicatedThreadOperation(delegate
			{
				// Throws ArgumentException for an undefined class instead of returning false.
				ValidateClassDefined(objectId.ClassName);

				bool exists = false;
				Dictionary<string, object> valuesForClass;
				if (objectMap.TryGetValue(objectId.ClassName, out valuesForClass))
				{
					exists = valuesForClass.ContainsKey(objectId.Name);
				}
				string applicationDefaultObjectName;
				// The application default's name is consulted only when the name is not in
				// objectMap.
				if (!exists && applicationDefaultNameMap.TryGetValue(objectId.ClassName, out applicationDefaultObjectName))
				{
					exists = (objectId.Name == applicationDefaultObjectName);
				}

				return exists;
			});
		}

		/// <summary>
		/// Gets all preference objects in a certain preference class.
		/// </summary>
		/// <param name="className">The preference class name.</param>
		/// <returns>A read-only list of preference objects.</returns>
		[ApiVersion("2.0")]
		public ReadOnlyCollection<PreferenceObject<T>> GetObjects<T>(string className)
		{
			// Returns the application default first, then the class's objects in dictionary
			// enumeration order; one object of another type argument makes the whole call throw
			// ArgumentException.
			Robustness.ValidateArgumentNotNullOrEmptyString("className", className);
			return ExecuteDedicatedThreadOperation(delegate
			{
				ValidateClassDefined(className);
				List<PreferenceObject<T>> list = new List<PreferenceObject<T>>();
				object obj;
				if (applicationDefaultMap.TryGetValue(className, out obj))
				{
					PreferenceObject<T> prefObj = obj as PreferenceObject<T>;
					ValidateCastedType(typeof(T), obj, prefObj);
					list.Add(prefObj);
				}
				Dictionary<string, object> valuesForClass;
				if (objectMap.TryGetValue(className, out valuesForClass))
				{
					foreach (object item in valuesForClass.Values)
					{
						PreferenceObject<T> prefObj = item as PreferenceObject<T>;
						ValidateCastedType(typeof(T), item, prefObj);
						list.Add(prefObj);
					}
				}
				return list.AsReadOnly();
			});
		}

		/// <summary>
		/// Gets a specific preference object.
		/// </summary>
		/// <returns>A preference object.</returns>
		/// <exception cref="ArgumentException"> if there are no preference objects with <paramref name="objectId"/> and there are no default objects in <paramref name="objectId.ClassName"/></exception>
		/// <exception cref="InvalidOperationException">if there is more than one default object set in <paramref name="objectId.ClassName"/></exception>
		[ApiVersion("2.0")]
		public PreferenceObject<T> GetObject<T>(PreferenceObjectIdentifier objectId)
		{
			Robustness.ValidateArgumentNotNull("objectId", objectId);
			return ExecuteDedicatedThreadOperation(delegate
			{
				Dictionary<string, object> valuesForClass;
				object temp;
				// A class is defined if either map knows it; temp holds the application default or
				// stays null.
				bool prefClassExists = objectMap.TryGetValue(objectId.ClassName, out valuesForClass);
				if (applicationDefaultMap.TryGetValue(objectId.ClassName, out temp))
				{
					prefClassExists = true;
				}

				if (!prefClassExists)
				{
					throw new ArgumentException(Localization.Format("Preference class {0} is not defined.", objectId.ClassName));
				}

				object obj;
				if (valuesForClass != null)
				{
					// Resolution order: the named object in objectMap, then the application
					// default if its name matches, then the class default from GetDefaultObject,
					// else ArgumentException.
					if (!valuesForClass.TryGetValue(objectId.Name, out obj))
					{
						if (temp != null)
						{
							PreferenceObject<T> prefObjTemp = temp as PreferenceObject<T>;
							if (prefObjTemp.Id.Name == objectId.Name)
							{
								return prefObjTemp;
							}
						}
						// Example: asking for Old in a class whose IsDefault object is Metric
						// returns Metric, not an error.
						PreferenceObject<T> defaultObject = GetDefaultObject<T>(objectId.ClassName);
						if (defaultObject == null)
						{
							throw new ArgumentException(Localization.Format("No preference object was found for Id={0} in preference class {1}.", objectId.Name, objectId.ClassName));
						}
						return defaultObject;
					}
				}
				else
				{
					// With no objectMap entry the class exists only through its application
					// default, which is returned whatever name was asked for.
					obj = temp;
				}
				PreferenceObject<T> prefObj = obj as PreferenceObject<T>;
				ValidateCastedType(typeof(T), obj, prefObj);
				return prefObj;
			});
		}

		/// <summary>
		/// Finds all preference objects with the same value.
		/// </summary>
		/// <param name="className">The name of the preference class.</param>
		/// <param name="value">The value of the preference object.</param>
		/// <returns>A read-only list of preference object identifiers.</returns>
		[ApiVersion("2.0")]
		public ReadOnlyCollection<PreferenceObjectIdentifier> FindAll<T>(string className, T value)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("className", className);
			Robustness.ValidateArgumentNotNull("value", value);
			return ExecuteDedicatedThreadOperation(delegate
			{
				Dictionary<string, object> valuesForClass;
				object temp;
				bool prefClassExists = objectMap.TryGetValue(className, out valuesForClass);
				// Both sources are searched: the application default first, then every object in
				// the class.
				if (applicationDefaultMap.TryGetValue(className, out temp))
				{
					prefClassExists = true;
				}

				if (!prefClassExists)
				{
					throw new ArgumentException(Localization.Format("Preference class {0} is not defined.", className));
				}

				List<PreferenceObjectIdentifier> result = new List<PreferenceObjectIdentifier>();
				if (temp != null)
				{
					PreferenceObject<T> prefObjTemp = temp as PreferenceObject<T>;
					ValidateCastedType(typeof(T), temp, prefObjTemp);
					// Matching uses the value's Equals, so reference types without an Equals
					// override match only the same instance.
					if (prefObjTemp.Value.Equals(value))
					{
						result.Add(prefObjTemp.Id);
					}
				}
				if (valuesForClass != null)
				{
					foreach (object item in valuesForClass.Values)
					{
						PreferenceObject<T> prefObj = item as PreferenceObject<T>;
						// Any object of another type argument throws ArgumentException rather than
						// being skipped.
						ValidateCastedType(typeof(T), item, prefObj);
						if (prefObj.Value.Equals(value))
						{
							result.Add(prefObj.Id);
						}
					}
				}
				return result.AsReadOnly();
			});
		}

		/// <summary>
		/// Finds a preference object with the same value as the given value.
		/// </summary>
		/// <param name="className">The name of the preference class.</param>
		/// <param name="value">The value to match.</param>
		/// <param name="objectId">A preferred preference object.</param>
		/// <returns>A preference object identifier. This is either <paramref name="objectId"/>, the default preference object identifier, or the first available preference object identifier.</returns>
		/// <exception cref="ArgumentException">if <paramref name="className"/> does not exist</exception>
		[ApiVersion("2.0")]
		public PreferenceObjectIdentifier Find<T>(string className, T value, PreferenceObjectIdentifier objectId)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("className", className);
			Robustness.ValidateArgumentNotNull("value", value);
			Robustness.ValidateArgumentNotNull("objectId", objectId);
			return ExecuteDedicatedThreadOperation(delegate
			{
				ValidateClassDefined(className);
				// FindAll runs its own ExecuteDedicatedThreadOperation inside this one and repeats
				// the class check.
				ReadOnlyCollection<PreferenceObjectIdentifier> objects = FindAll(className, value);
				if (objects.Count == 0)
				{
					// With no value match, the class default is returned (IsDefault first, then
					// application default), or ArgumentException when neither exists.
					PreferenceObject<T> defaultObject = GetDefaultObject<T>(className);
					if (defaultObject == null)
					{
						throw new ArgumentException(Localization.Format("No default preference object was found for preference class {0}.", className));
					}
					return defaultObject.Id;
				}
				// Example: matches [A, B] with objectId B give B; with objectId C they give A, the
				// first match.
				if (objects.Contains(objectId))
				{
					return objects[objects.IndexOf(objectId)];
				}
				return objects[0];
			});
		}

		/// <summary>
		/// Defines a default preference object for a preference class.
		/// It can be overridden in the Elteno services.config file.
		/// </summary>
		/// <param name="preferenceObject">The preference object to add.</param>
		[ApiVersion("2.0")]
		public void AddApplicationDefault<T>(PreferenceObject<T> preferenceObject)
		{
			Robustness.ValidateArgumentNotNull("preferenceObject", preferenceObject);
			ExecuteDedicatedThreadOperation(delegate
			{
				ValidateAddObjectForDefaultRules(preferenceObject);
				Dictionary<string, object> valuesForClass;
				if (objectMap.TryGetValue(preferenceObject.Id.ClassName, out valuesForClass))
				{
					if (valuesForClass.Count > 0)
					{
						// Same type-argument check as in Add: the first stored object stands for
						// the whole class.
						using (IEnumerator<string> en = valuesForClass.Keys.GetEnumerator())
						{
							en.MoveNext();
							object obj = valuesForClass[en.Current];
							PreferenceObject<T> prefObj = obj as PreferenceObject<T>;
							ValidateCastedType(typeof(T), obj, prefObj);
						}
					}
				}
				// Joins the object's synchronisation token with this service's token.
				preferenceObject.ThreadSynchronisationToken.Unify(this.ThreadSynchronisationToken);
				// Set before registration, so ApplyChanges refuses this object and
				// ValidateAddObjectForDefaultRules counts it for later additions.
				preferenceObject.IsApplicationDefault = true;
                // Dictionary.Add throws ArgumentException if the class already has an entry, so a
                // class can get only one application default.
                classTypeMap.Add(preferenceObject.Id.ClassName, typeof(T));
				// Kept out of objectMap and out of the diff, so the application default is held in
				// memory only.
				applicationDefaultMap.Add(preferenceObject.Id.ClassName, preferenceObject);
				applicationDefaultNameMap.Add(preferenceObject.Id.ClassName, preferenceObject.Id.Name);
				preferenceObject.ValueChanged += PrefObjectValueChanged;
			});
		}

		/// <summary>
		/// Gets a list of names of all preference objects in a preference class.
		/// </summary>
		/// <param name="className">The preference class.</param>
		/// <returns>List of object names.</returns>
		[ApiVersion("2.0")]
		public IList<string> GetAllObjectNames(string className)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("className", className);
			// Returns the application default's name first, then the other names; an unknown class
			// yields an empty list rather than an exception.
			return ExecuteDedicatedThreadOperation(delegate
			{
				List<string> objectNames = new List<string>();
				string applicationDefaultObjectName;
				if (applicationDefaultNameMap.TryGetValue(className, out applicationDefaultObjectName))
				{
					objectNames.Add(applicationDefaultObjectName);
				}
				Dictionary<string, object> valuesForClass;
				if (objectMap.TryGetValue(className, out valuesForClass))
				{
					foreach (string objectName in valuesForClass.Keys)
					{
						objectNames.Add(objectName);
					}
				}
				return objectNames;
			});
		}
	}
}
