/*
 * Registers managed data methods with a CxxSession as external operations, so that native queries
 * can call back into them. RegisterExternalMethods scans the global registry for NCFE and
 * aggregation methods, and then for a cast method between every ordered pair of available data
 * types. It skips any method whose query operator name is null or that the session already knows
 * for the same Cxx result type. RegisterExternalMethod chooses the wrapper and the session
 * registration call by method kind. For aggregations it probes a group accumulator to pick the
 * iterative, sorted or dependent path and to collect dependency aggregations. The Convert helpers
 * turn property workers into property containers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.CalculationMethods;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Cxx {

	[DoNotUseOutsideAssembly]
	internal static class CxxSessionUtilities {

		public static void RegisterExternalMethods(CxxSession session, GlobalMethodRegistry allMethods, RegisteredDataPropertyRegister registeredProperties) {
			foreach (DataMethod method in allMethods.GetAllMethodsExceptExpressionFunctions()) {
				// Only NCFE and aggregation methods are passed on here, because
				// RegisterExternalMethod throws for any other kind.
				if (method is INcfeMethod || method is IAggregationMethod) {
					DataMethod method1 = method;
					DataType resultType = ((IDataMethodSignature)method1).ResultType;

					string operatorName = method1.QueryOperatorName;
					// The existence check is keyed by operator name plus Cxx result type, so an
					// operation the session already has for that pair is left in place and is not
					// registered a second time.
					if (operatorName != null && session.HasDataMethod(operatorName, resultType.CxxDataType) == false) {
						RegisterExternalMethod(session, method, registeredProperties, allMethods);
					}
				}
			}

			// Both loops run over the same list, so pairs with the same from and to type are
			// included; N available types give N*N cast methods checked.
			foreach (DataType fromType in DataType.AvailableDataTypes) {
				foreach (DataType toType in DataType.AvailableDataTypes) {
					DataMethod method1 = CastMethodFactory.Create(fromType, toType);
					string operatorName = method1.QueryOperatorName;
					// A cast is keyed by its target type's Cxx type, because that is the cast's
					// result type.
					if (operatorName != null && session.HasDataMethod(operatorName, toType.CxxDataType) == false) {
						RegisterExternalMethod(session, method1, registeredProperties, allMethods);
					}
				}
			}
		}

		public static void RegisterExternalMethod(CxxSession session,
		                                          DataMethod method,
		                                          RegisteredDataPropertyRegister propReg,
		                                          GlobalMethodRegistry methodReg) {
			switch (method) {
				case INcfeMethod ncfeMethod:
					// Row methods are tested before the general NCFE path, so they are registered
					// as row operations with the row wrapper's worker and never as column
					// operations.
					if (method is IRowMethod rowMethod) {
						CxxExternalRowMethodWrapper rowWrapper =
							new CxxExternalRowMethodWrapper(rowMethod);
						session.RegisterExternalRowOp(
							method.QueryOperatorName,
							ncfeMethod.ResultType.CxxDataType,
							rowWrapper.Worker);
						break;
					}

					CxxExternalNcfeMethodWrapper ncfeWrapper =
						new CxxExternalNcfeMethodWrapper(ncfeMethod, methodReg, propReg);
					session.RegisterExternalColumnOp(
						method.QueryOperatorName,
						ncfeMethod.ResultType.CxxDataType,
						ncfeWrapper.Worker);
					break;
				case IAggregationMethod aggregationMethod:
					// Holds one count per argument of the dependency aggregations that argument
					// declares; it is filled only when the accumulator is dependent.
					List<int> aggArgCount = new List<int>();

					List<CxxAggregationDependency> aggDeps = new List<CxxAggregationDependency>();
					// A method that supplies its own native worker is registered right away, with
					// no dependencies and no probing.
					if (aggregationMethod.TryCreateCxxWorker(out CxxIterativeAggregationOpWorker worker)) {
						session.RegisterExternalIterativeAggregationOp(
							method.QueryOperatorName,
							aggregationMethod.ResultType.CxxDataType,
							aggDeps,
							worker);
						break;
					}

					// One probe property set is built per argument type, starting from the
					// standard properties and adding the type's default comparer and formatter;
					// these exist only to create an accumulator whose kind can be inspected, and
					// the dependent wrapper also receives them.
					List<DataColumnProperties> probeProperties = new List<DataColumnProperties>();
					foreach (CalculationType argType in aggregationMethod.ArgumentTypes) {
						DataColumnProperties properties = new DataColumnProperties(((IDataPropertyRegistry)propReg).GetStandardProperties());
						properties.DataType = argType.DataType;
						properties.Comparer = argType.DataType.DefaultComparer;
						properties.Formatter = argType.DataType.Formatter;
						probeProperties.Add(properties);
					}

					IGroupAccumulator accumulator = aggregationMethod.CreateGroupAccumulator(probeProperties);
					if (accumulator is IDependentGroupAccumulator dependentGroupAccumulator) {
						for (int index = 0; index < probeProperties.Count; index++) {
							// Each dependency is looked up as an aggregation over a single column
							// of this argument's data type.
							var calcTypes = CalculationType.Columns(probeProperties[index].DataType);
							int validArgCount = 0;
							IList<string> methodNames = dependentGroupAccumulator.GetDependencies(index);
							foreach (string methodName in methodNames) {
								// Counted before validation, but any invalid name throws, so the
								// final count equals the number of names; for example, argument 0
								// declaring "Sum" and "Count" adds two dependencies with index 0
								// and sets aggArgCount[0] to 2.
								validArgCount++;
								DataMethod dependencyMethod =
									methodReg.FindMethod(methodName,
									                     calcTypes,
									                     DataMethodCategory.AggregationMethod);
								if (dependencyMethod == null || (dependencyMethod is IAggregationMethod) == false) {
									throw ExceptionHelper.InvalidOperation("Invalid aggregation method '{0}' in dependency.", methodName);
								}

								CxxAggregationDependency aggregation =
									new CxxAggregationDependency(dependencyMethod.QueryOperatorName,
									                             ((IAggregationMethod) dependencyMethod).ResultType.CxxDataType,
									                             index);

								aggDeps.Add(aggregation);
							}

							aggArgCount.Add(validArgCount);
						}
					}

					// The order of the checks decides the path: iterative wins over sorted, and
					// any other accumulator falls through to the dependent wrapper.
					if (accumulator is IIterativeGroupAccumulator) {
						CxxExternalIterativeAggregationMethodWrapper wrapper =
							new CxxExternalIterativeAggregationMethodWrapper(aggregationMethod,
							                                                 aggArgCount,
							                                                 methodReg);

						session.RegisterExternalIterativeAggregationOp(
							method.QueryOperatorName,
							aggregationMethod.ResultType.CxxDataType,
							aggDeps,
							wrapper.Worker);
					} else if (accumulator is ISortedGroupAccumulator) {
						CxxExternalSortedAggregationMethodWrapper wrapper =
							new CxxExternalSortedAggregationMethodWrapper(aggregationMethod,
							                                              aggArgCount);

						// The sorted path also passes the first argument's Cxx type, so it needs
						// at least one argument type or probeProperties[0] throws.
						session.RegisterExternalSortedAggregationOp(
							method.QueryOperatorName,
							probeProperties[0].DataType.CxxDataType,
							aggregationMethod.ResultType.CxxDataType,
							aggDeps,
							wrapper.Worker);
					} else {
						CxxExternalDependentAggregationMethodWrapper wrapper =
							new CxxExternalDependentAggregationMethodWrapper(aggregationMethod,
							                                                 aggArgCount,
							                                                 probeProperties);

						session.RegisterExternalDependentAggregationOp(
							method.QueryOperatorName,
							aggregationMethod.ResultType.CxxDataType,
							aggDeps,
							wrapper.Worker);
					}

					break;
				default:
					throw ExceptionHelper.Argument("Unknown method type: " + method.GetType());
			}
		}

		[DoNotUseOutsideAssembly]
		internal static IDataPropertyContainer[] Convert(IList<PropertiesWorker> workers) {
			// Each worker is converted in turn, so the output array keeps the order of the input
			// list.
			IDataPropertyContainer[] array = new IDataPropertyContainer[workers.Count];
			for (int i = 0; i < workers.Count; i++) {
				array[i] = Convert(workers[i]);
			}
			return array;
		}

		[DoNotUseOutsideAssembly]
		internal static IDataPropertyContainer Convert(PropertiesWorker worker) {
			// The worker is invoked on every call, and its accessor result is wrapped as a
			// property container.
			return new WrappedPropertyContainer(worker.Invoke().Get<IDataPropertiesAccessor>());
		}
	}

}
