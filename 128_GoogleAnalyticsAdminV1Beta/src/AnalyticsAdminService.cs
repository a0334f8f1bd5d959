// Stand-in for Google's Analytics Admin V1Beta client library (Google.Analytics.Admin.V1Beta, which
// no package registry serves), written from its callers: the head of the generated gRPC client whose
// tail is src/AnalyticsAdminServiceClient.g.cs (service name, marshallers, method descriptors,
// constructors, NewInstance, the last ListCustomDimensionsAsync overload that the tail calls) and
// the list calls the Gax-style AnalyticsAdminServiceClient makes.
// The messages come from protos/analytics_admin.proto (compiled by Grpc.Tools, messages only).
#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Google.Analytics.Admin.V1Beta {
  /// <summary>
  /// Service interface for the <c>AnalyticsAdmin</c> API.
  /// </summary>
  public static partial class AnalyticsAdminService
  {
    static readonly string __ServiceName = "google.analytics.admin.v1beta.AnalyticsAdminService";

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListAccountsRequest> __Marshaller_google_analytics_admin_v1beta_ListAccountsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListAccountsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListAccountsResponse> __Marshaller_google_analytics_admin_v1beta_ListAccountsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListAccountsResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest> __Marshaller_google_analytics_admin_v1beta_ListPropertiesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse> __Marshaller_google_analytics_admin_v1beta_ListPropertiesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest> __Marshaller_google_analytics_admin_v1beta_ListAccountSummariesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse> __Marshaller_google_analytics_admin_v1beta_ListAccountSummariesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionRequest> __Marshaller_google_analytics_admin_v1beta_AcknowledgeUserDataCollectionRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionResponse> __Marshaller_google_analytics_admin_v1beta_AcknowledgeUserDataCollectionResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.GetMeasurementProtocolSecretRequest> __Marshaller_google_analytics_admin_v1beta_GetMeasurementProtocolSecretRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.GetMeasurementProtocolSecretRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret> __Marshaller_google_analytics_admin_v1beta_MeasurementProtocolSecret = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsRequest> __Marshaller_google_analytics_admin_v1beta_ListMeasurementProtocolSecretsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsResponse> __Marshaller_google_analytics_admin_v1beta_ListMeasurementProtocolSecretsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.CreateMeasurementProtocolSecretRequest> __Marshaller_google_analytics_admin_v1beta_CreateMeasurementProtocolSecretRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.CreateMeasurementProtocolSecretRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.DeleteMeasurementProtocolSecretRequest> __Marshaller_google_analytics_admin_v1beta_DeleteMeasurementProtocolSecretRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.DeleteMeasurementProtocolSecretRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.UpdateMeasurementProtocolSecretRequest> __Marshaller_google_analytics_admin_v1beta_UpdateMeasurementProtocolSecretRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.UpdateMeasurementProtocolSecretRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsRequest> __Marshaller_google_analytics_admin_v1beta_SearchChangeHistoryEventsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsResponse> __Marshaller_google_analytics_admin_v1beta_SearchChangeHistoryEventsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.CreateConversionEventRequest> __Marshaller_google_analytics_admin_v1beta_CreateConversionEventRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.CreateConversionEventRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ConversionEvent> __Marshaller_google_analytics_admin_v1beta_ConversionEvent = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ConversionEvent.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.GetConversionEventRequest> __Marshaller_google_analytics_admin_v1beta_GetConversionEventRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.GetConversionEventRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.DeleteConversionEventRequest> __Marshaller_google_analytics_admin_v1beta_DeleteConversionEventRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.DeleteConversionEventRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListConversionEventsRequest> __Marshaller_google_analytics_admin_v1beta_ListConversionEventsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListConversionEventsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListConversionEventsResponse> __Marshaller_google_analytics_admin_v1beta_ListConversionEventsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListConversionEventsResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.CreateCustomDimensionRequest> __Marshaller_google_analytics_admin_v1beta_CreateCustomDimensionRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.CreateCustomDimensionRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.CustomDimension> __Marshaller_google_analytics_admin_v1beta_CustomDimension = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.CustomDimension.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.UpdateCustomDimensionRequest> __Marshaller_google_analytics_admin_v1beta_UpdateCustomDimensionRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.UpdateCustomDimensionRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsRequest> __Marshaller_google_analytics_admin_v1beta_ListCustomDimensionsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsResponse> __Marshaller_google_analytics_admin_v1beta_ListCustomDimensionsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsResponse.Parser));

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.ListAccountsRequest, global::Google.Analytics.Admin.V1Beta.ListAccountsResponse> __Method_ListAccounts = new grpc::Method<global::Google.Analytics.Admin.V1Beta.ListAccountsRequest, global::Google.Analytics.Admin.V1Beta.ListAccountsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListAccounts",
        __Marshaller_google_analytics_admin_v1beta_ListAccountsRequest,
        __Marshaller_google_analytics_admin_v1beta_ListAccountsResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest, global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse> __Method_ListProperties = new grpc::Method<global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest, global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListProperties",
        __Marshaller_google_analytics_admin_v1beta_ListPropertiesRequest,
        __Marshaller_google_analytics_admin_v1beta_ListPropertiesResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest, global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse> __Method_ListAccountSummaries = new grpc::Method<global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest, global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListAccountSummaries",
        __Marshaller_google_analytics_admin_v1beta_ListAccountSummariesRequest,
        __Marshaller_google_analytics_admin_v1beta_ListAccountSummariesResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionRequest, global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionResponse> __Method_AcknowledgeUserDataCollection = new grpc::Method<global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionRequest, global::Google.Analytics.Admin.V1Beta.AcknowledgeUserDataCollectionResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "AcknowledgeUserDataCollection",
        __Marshaller_google_analytics_admin_v1beta_AcknowledgeUserDataCollectionRequest,
        __Marshaller_google_analytics_admin_v1beta_AcknowledgeUserDataCollectionResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.GetMeasurementProtocolSecretRequest, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret> __Method_GetMeasurementProtocolSecret = new grpc::Method<global::Google.Analytics.Admin.V1Beta.GetMeasurementProtocolSecretRequest, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetMeasurementProtocolSecret",
        __Marshaller_google_analytics_admin_v1beta_GetMeasurementProtocolSecretRequest,
        __Marshaller_google_analytics_admin_v1beta_MeasurementProtocolSecret);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsRequest, global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsResponse> __Method_ListMeasurementProtocolSecrets = new grpc::Method<global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsRequest, global::Google.Analytics.Admin.V1Beta.ListMeasurementProtocolSecretsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListMeasurementProtocolSecrets",
        __Marshaller_google_analytics_admin_v1beta_ListMeasurementProtocolSecretsRequest,
        __Marshaller_google_analytics_admin_v1beta_ListMeasurementProtocolSecretsResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.CreateMeasurementProtocolSecretRequest, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret> __Method_CreateMeasurementProtocolSecret = new grpc::Method<global::Google.Analytics.Admin.V1Beta.CreateMeasurementProtocolSecretRequest, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateMeasurementProtocolSecret",
        __Marshaller_google_analytics_admin_v1beta_CreateMeasurementProtocolSecretRequest,
        __Marshaller_google_analytics_admin_v1beta_MeasurementProtocolSecret);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.DeleteMeasurementProtocolSecretRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_DeleteMeasurementProtocolSecret = new grpc::Method<global::Google.Analytics.Admin.V1Beta.DeleteMeasurementProtocolSecretRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteMeasurementProtocolSecret",
        __Marshaller_google_analytics_admin_v1beta_DeleteMeasurementProtocolSecretRequest,
        __Marshaller_google_protobuf_Empty);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.UpdateMeasurementProtocolSecretRequest, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret> __Method_UpdateMeasurementProtocolSecret = new grpc::Method<global::Google.Analytics.Admin.V1Beta.UpdateMeasurementProtocolSecretRequest, global::Google.Analytics.Admin.V1Beta.MeasurementProtocolSecret>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateMeasurementProtocolSecret",
        __Marshaller_google_analytics_admin_v1beta_UpdateMeasurementProtocolSecretRequest,
        __Marshaller_google_analytics_admin_v1beta_MeasurementProtocolSecret);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsRequest, global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsResponse> __Method_SearchChangeHistoryEvents = new grpc::Method<global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsRequest, global::Google.Analytics.Admin.V1Beta.SearchChangeHistoryEventsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SearchChangeHistoryEvents",
        __Marshaller_google_analytics_admin_v1beta_SearchChangeHistoryEventsRequest,
        __Marshaller_google_analytics_admin_v1beta_SearchChangeHistoryEventsResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.CreateConversionEventRequest, global::Google.Analytics.Admin.V1Beta.ConversionEvent> __Method_CreateConversionEvent = new grpc::Method<global::Google.Analytics.Admin.V1Beta.CreateConversionEventRequest, global::Google.Analytics.Admin.V1Beta.ConversionEvent>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateConversionEvent",
        __Marshaller_google_analytics_admin_v1beta_CreateConversionEventRequest,
        __Marshaller_google_analytics_admin_v1beta_ConversionEvent);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.GetConversionEventRequest, global::Google.Analytics.Admin.V1Beta.ConversionEvent> __Method_GetConversionEvent = new grpc::Method<global::Google.Analytics.Admin.V1Beta.GetConversionEventRequest, global::Google.Analytics.Admin.V1Beta.ConversionEvent>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetConversionEvent",
        __Marshaller_google_analytics_admin_v1beta_GetConversionEventRequest,
        __Marshaller_google_analytics_admin_v1beta_ConversionEvent);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.DeleteConversionEventRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_DeleteConversionEvent = new grpc::Method<global::Google.Analytics.Admin.V1Beta.DeleteConversionEventRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteConversionEvent",
        __Marshaller_google_analytics_admin_v1beta_DeleteConversionEventRequest,
        __Marshaller_google_protobuf_Empty);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.ListConversionEventsRequest, global::Google.Analytics.Admin.V1Beta.ListConversionEventsResponse> __Method_ListConversionEvents = new grpc::Method<global::Google.Analytics.Admin.V1Beta.ListConversionEventsRequest, global::Google.Analytics.Admin.V1Beta.ListConversionEventsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListConversionEvents",
        __Marshaller_google_analytics_admin_v1beta_ListConversionEventsRequest,
        __Marshaller_google_analytics_admin_v1beta_ListConversionEventsResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.CreateCustomDimensionRequest, global::Google.Analytics.Admin.V1Beta.CustomDimension> __Method_CreateCustomDimension = new grpc::Method<global::Google.Analytics.Admin.V1Beta.CreateCustomDimensionRequest, global::Google.Analytics.Admin.V1Beta.CustomDimension>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateCustomDimension",
        __Marshaller_google_analytics_admin_v1beta_CreateCustomDimensionRequest,
        __Marshaller_google_analytics_admin_v1beta_CustomDimension);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.UpdateCustomDimensionRequest, global::Google.Analytics.Admin.V1Beta.CustomDimension> __Method_UpdateCustomDimension = new grpc::Method<global::Google.Analytics.Admin.V1Beta.UpdateCustomDimensionRequest, global::Google.Analytics.Admin.V1Beta.CustomDimension>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateCustomDimension",
        __Marshaller_google_analytics_admin_v1beta_UpdateCustomDimensionRequest,
        __Marshaller_google_analytics_admin_v1beta_CustomDimension);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsRequest, global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsResponse> __Method_ListCustomDimensions = new grpc::Method<global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsRequest, global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListCustomDimensions",
        __Marshaller_google_analytics_admin_v1beta_ListCustomDimensionsRequest,
        __Marshaller_google_analytics_admin_v1beta_ListCustomDimensionsResponse);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::Google.Analytics.Admin.V1Beta.AnalyticsAdminReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for AnalyticsAdmin</summary>
    public partial class AnalyticsAdminServiceClient
    {
      /// <summary>Creates a new client for AnalyticsAdmin</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public AnalyticsAdminServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for AnalyticsAdmin that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public AnalyticsAdminServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected AnalyticsAdminServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected AnalyticsAdminServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Returns all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::Google.Analytics.Admin.V1Beta.ListAccountsResponse ListAccounts(global::Google.Analytics.Admin.V1Beta.ListAccountsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListAccounts(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::Google.Analytics.Admin.V1Beta.ListAccountsResponse ListAccounts(global::Google.Analytics.Admin.V1Beta.ListAccountsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ListAccounts, null, options, request);
      }
      /// <summary>
      /// Returns all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListAccountsResponse> ListAccountsAsync(global::Google.Analytics.Admin.V1Beta.ListAccountsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListAccountsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListAccountsResponse> ListAccountsAsync(global::Google.Analytics.Admin.V1Beta.ListAccountsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ListAccounts, null, options, request);
      }
      /// <summary>
      /// Returns child Properties under the specified parent Account.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse ListProperties(global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListProperties(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns child Properties under the specified parent Account.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse ListProperties(global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ListProperties, null, options, request);
      }
      /// <summary>
      /// Returns child Properties under the specified parent Account.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse> ListPropertiesAsync(global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListPropertiesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns child Properties under the specified parent Account.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListPropertiesResponse> ListPropertiesAsync(global::Google.Analytics.Admin.V1Beta.ListPropertiesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ListProperties, null, options, request);
      }
      /// <summary>
      /// Returns summaries of all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse ListAccountSummaries(global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListAccountSummaries(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns summaries of all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse ListAccountSummaries(global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_ListAccountSummaries, null, options, request);
      }
      /// <summary>
      /// Returns summaries of all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse> ListAccountSummariesAsync(global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListAccountSummariesAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      /// <summary>
      /// Returns summaries of all accounts accessible by the caller.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListAccountSummariesResponse> ListAccountSummariesAsync(global::Google.Analytics.Admin.V1Beta.ListAccountSummariesRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ListAccountSummaries, null, options, request);
      }
      /// <summary>
      /// Lists CustomDimensions on a property.
      /// </summary>
      /// <param name="request">The request to send to the server.</param>
      /// <param name="options">The options for the call.</param>
      /// <returns>The call object.</returns>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsResponse> ListCustomDimensionsAsync(global::Google.Analytics.Admin.V1Beta.ListCustomDimensionsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ListCustomDimensions, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override AnalyticsAdminServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new AnalyticsAdminServiceClient(configuration);
      }
    }
  }
}
#endregion
