#pragma warning disable 0414, 1591
#region Designer generated code

using gax = Google.Api.Gax;
using gaxgrpc = Google.Api.Gax.Grpc;
using grpccore = global::Grpc.Core;
using proto = global::Google.Protobuf;
using sys = global::System;
using scg = global::System.Collections.Generic;
using sco = global::System.Collections.ObjectModel;
namespace Google.Analytics.Admin.V1Beta {
  /// <summary>
  /// Service interface for the <c>AnalyticsAdmin</c> API.
  /// </summary>
  public static partial class AnalyticsAdminService {
    
    /// <summary>Client for AnalyticsAdmin</summary>
    public partial class AnalyticsAdminServiceClient : grpccore::ClientBase<AnalyticsAdminServiceClient> {

      /// <summary>
      /// Lookup for a single secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual MeasurementProtocolSecret GetMeasurementProtocolSecret(GetMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_GetMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Lookup for a single secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<MeasurementProtocolSecret> GetMeasurementProtocolSecretAsync(GetMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return GetMeasurementProtocolSecretAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Lookup for a single secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<MeasurementProtocolSecret> GetMeasurementProtocolSecretAsync(GetMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_GetMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Returns child MeasurementProtocolSecret resources.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ListMeasurementProtocolSecretsResponse ListMeasurementProtocolSecrets(ListMeasurementProtocolSecretsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return ListMeasurementProtocolSecrets(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns child MeasurementProtocolSecret resources.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ListMeasurementProtocolSecretsResponse ListMeasurementProtocolSecrets(ListMeasurementProtocolSecretsRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_ListMeasurementProtocolSecrets, null, options, request);
      }
      /// <summary>
      /// Returns child MeasurementProtocolSecret resources.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ListMeasurementProtocolSecretsResponse> ListMeasurementProtocolSecretsAsync(ListMeasurementProtocolSecretsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return ListMeasurementProtocolSecretsAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns child MeasurementProtocolSecret resources.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ListMeasurementProtocolSecretsResponse> ListMeasurementProtocolSecretsAsync(ListMeasurementProtocolSecretsRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_ListMeasurementProtocolSecrets, null, options, request);
      }
      /// <summary>
      /// Creates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual MeasurementProtocolSecret CreateMeasurementProtocolSecret(CreateMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return CreateMeasurementProtocolSecret(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Creates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual MeasurementProtocolSecret CreateMeasurementProtocolSecret(CreateMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_CreateMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Creates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<MeasurementProtocolSecret> CreateMeasurementProtocolSecretAsync(CreateMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return CreateMeasurementProtocolSecretAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Creates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<MeasurementProtocolSecret> CreateMeasurementProtocolSecretAsync(CreateMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_CreateMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Deletes target MeasurementProtocolSecret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual proto::WellKnownTypes.Empty DeleteMeasurementProtocolSecret(DeleteMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return DeleteMeasurementProtocolSecret(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Deletes target MeasurementProtocolSecret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual proto::WellKnownTypes.Empty DeleteMeasurementProtocolSecret(DeleteMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_DeleteMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Deletes target MeasurementProtocolSecret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<proto::WellKnownTypes.Empty> DeleteMeasurementProtocolSecretAsync(DeleteMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return DeleteMeasurementProtocolSecretAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Deletes target MeasurementProtocolSecret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<proto::WellKnownTypes.Empty> DeleteMeasurementProtocolSecretAsync(DeleteMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_DeleteMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Updates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual MeasurementProtocolSecret UpdateMeasurementProtocolSecret(UpdateMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return UpdateMeasurementProtocolSecret(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Updates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual MeasurementProtocolSecret UpdateMeasurementProtocolSecret(UpdateMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_UpdateMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Updates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<MeasurementProtocolSecret> UpdateMeasurementProtocolSecretAsync(UpdateMeasurementProtocolSecretRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return UpdateMeasurementProtocolSecretAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Updates a measurement protocol secret.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<MeasurementProtocolSecret> UpdateMeasurementProtocolSecretAsync(UpdateMeasurementProtocolSecretRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_UpdateMeasurementProtocolSecret, null, options, request);
      }
      /// <summary>
      /// Acknowledges that the user has said to their website users that
      /// they will collect their data.
      /// 
      /// This blocks changing UserDataSettings.data_collection_enabled.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual AcknowledgeUserDataCollectionResponse AcknowledgeUserDataCollection(AcknowledgeUserDataCollectionRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return AcknowledgeUserDataCollection(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Acknowledges that the user has said to their website users that
      /// they will collect their data.
      /// 
      /// This blocks changing UserDataSettings.data_collection_enabled.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual AcknowledgeUserDataCollectionResponse AcknowledgeUserDataCollection(AcknowledgeUserDataCollectionRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_AcknowledgeUserDataCollection, null, options, request);
      }
      /// <summary>
      /// Acknowledges that the user has said to their website users that
      /// they will collect their data.
      /// 
      /// This blocks changing UserDataSettings.data_collection_enabled.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<AcknowledgeUserDataCollectionResponse> AcknowledgeUserDataCollectionAsync(AcknowledgeUserDataCollectionRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return AcknowledgeUserDataCollectionAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Acknowledges that the user has said to their website users that
      /// they will collect their data.
      /// 
      /// This blocks changing UserDataSettings.data_collection_enabled.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<AcknowledgeUserDataCollectionResponse> AcknowledgeUserDataCollectionAsync(AcknowledgeUserDataCollectionRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_AcknowledgeUserDataCollection, null, options, request);
      }
      /// <summary>
      /// Searches through all changes to an account or its children given the specified set of
      /// filters.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual SearchChangeHistoryEventsResponse SearchChangeHistoryEvents(SearchChangeHistoryEventsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return SearchChangeHistoryEvents(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Searches through all changes to an account or its children given the specified set of
      /// filters.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual SearchChangeHistoryEventsResponse SearchChangeHistoryEvents(SearchChangeHistoryEventsRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_SearchChangeHistoryEvents, null, options, request);
      }
      /// <summary>
      /// Searches through all changes to an account or its children given the specified set of
      /// filters.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<SearchChangeHistoryEventsResponse> SearchChangeHistoryEventsAsync(SearchChangeHistoryEventsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return SearchChangeHistoryEventsAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Searches through all changes to an account or its children given the specified set of
      /// filters.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<SearchChangeHistoryEventsResponse> SearchChangeHistoryEventsAsync(SearchChangeHistoryEventsRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_SearchChangeHistoryEvents, null, options, request);
      }
      /// <summary>
      /// Creates a conversion event with the specified attributes.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ConversionEvent CreateConversionEvent(CreateConversionEventRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return CreateConversionEvent(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Creates a conversion event with the specified attributes.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ConversionEvent CreateConversionEvent(CreateConversionEventRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_CreateConversionEvent, null, options, request);
      }
      /// <summary>
      /// Creates a conversion event with the specified attributes.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ConversionEvent> CreateConversionEventAsync(CreateConversionEventRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return CreateConversionEventAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Creates a conversion event with the specified attributes.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ConversionEvent> CreateConversionEventAsync(CreateConversionEventRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_CreateConversionEvent, null, options, request);
      }
      /// <summary>
      /// Retrieve a single conversion event.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ConversionEvent GetConversionEvent(GetConversionEventRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return GetConversionEvent(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Retrieve a single conversion event.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ConversionEvent GetConversionEvent(GetConversionEventRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_GetConversionEvent, null, options, request);
      }
      /// <summary>
      /// Retrieve a single conversion event.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ConversionEvent> GetConversionEventAsync(GetConversionEventRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return GetConversionEventAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Retrieve a single conversion event.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ConversionEvent> GetConversionEventAsync(GetConversionEventRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_GetConversionEvent, null, options, request);
      }
      /// <summary>
      /// Deletes a conversion event in a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual proto::WellKnownTypes.Empty DeleteConversionEvent(DeleteConversionEventRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return DeleteConversionEvent(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Deletes a conversion event in a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual proto::WellKnownTypes.Empty DeleteConversionEvent(DeleteConversionEventRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_DeleteConversionEvent, null, options, request);
      }
      /// <summary>
      /// Deletes a conversion event in a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<proto::WellKnownTypes.Empty> DeleteConversionEventAsync(DeleteConversionEventRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return DeleteConversionEventAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Deletes a conversion event in a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<proto::WellKnownTypes.Empty> DeleteConversionEventAsync(DeleteConversionEventRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_DeleteConversionEvent, null, options, request);
      }
      /// <summary>
      /// Returns a list of conversion events in the specified parent property.
      /// Returns an empty list if no conversion events are found.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ListConversionEventsResponse ListConversionEvents(ListConversionEventsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return ListConversionEvents(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns a list of conversion events in the specified parent property.
      /// Returns an empty list if no conversion events are found.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ListConversionEventsResponse ListConversionEvents(ListConversionEventsRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_ListConversionEvents, null, options, request);
      }
      /// <summary>
      /// Returns a list of conversion events in the specified parent property.
      /// Returns an empty list if no conversion events are found.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ListConversionEventsResponse> ListConversionEventsAsync(ListConversionEventsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return ListConversionEventsAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns a list of conversion events in the specified parent property.
      /// Returns an empty list if no conversion events are found.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ListConversionEventsResponse> ListConversionEventsAsync(ListConversionEventsRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_ListConversionEvents, null, options, request);
      }
      /// <summary>
      /// Creates a CustomDimension.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual CustomDimension CreateCustomDimension(CreateCustomDimensionRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return CreateCustomDimension(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Creates a CustomDimension.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual CustomDimension CreateCustomDimension(CreateCustomDimensionRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_CreateCustomDimension, null, options, request);
      }
      /// <summary>
      /// Creates a CustomDimension.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<CustomDimension> CreateCustomDimensionAsync(CreateCustomDimensionRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return CreateCustomDimensionAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Creates a CustomDimension.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<CustomDimension> CreateCustomDimensionAsync(CreateCustomDimensionRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_CreateCustomDimension, null, options, request);
      }
      /// <summary>
      /// Updates a CustomDimension on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual CustomDimension UpdateCustomDimension(UpdateCustomDimensionRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return UpdateCustomDimension(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Updates a CustomDimension on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual CustomDimension UpdateCustomDimension(UpdateCustomDimensionRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_UpdateCustomDimension, null, options, request);
      }
      /// <summary>
      /// Updates a CustomDimension on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<CustomDimension> UpdateCustomDimensionAsync(UpdateCustomDimensionRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return UpdateCustomDimensionAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Updates a CustomDimension on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<CustomDimension> UpdateCustomDimensionAsync(UpdateCustomDimensionRequest request, grpccore::CallOptions options) {
        return CallInvoker.AsyncUnaryCall(__Method_UpdateCustomDimension, null, options, request);
      }
      /// <summary>
      /// Lists CustomDimensions on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ListCustomDimensionsResponse ListCustomDimensions(ListCustomDimensionsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return ListCustomDimensions(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Lists CustomDimensions on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The response received from the server.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual ListCustomDimensionsResponse ListCustomDimensions(ListCustomDimensionsRequest request, grpccore::CallOptions options) {
        return CallInvoker.BlockingUnaryCall(__Method_ListCustomDimensions, null, options, request);
      }
      /// <summary>
      /// Lists CustomDimensions on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
      /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
      /// <param name="cancellationToken">An optional token for canceling the call.</param>
      /// <returns>The call object.</returns>
      [sys::CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpccore::AsyncUnaryCall<ListCustomDimensionsResponse> ListCustomDimensionsAsync(ListCustomDimensionsRequest request, grpccore::Metadata headers = null, sys::DateTime? deadline = null, sys::Threading.CancellationToken cancellationToken = default(sys::Threading.CancellationToken)) {
        return ListCustomDimensionsAsync(request, new grpccore::CallOptions(headers, deadline, cancellationToken));
      }
    }

  }
}
#endregion
