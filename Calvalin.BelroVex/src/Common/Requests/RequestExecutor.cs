/*
 * Sends RestSharp requests through one shared client and turns each response into the object that
 * the request's callback receives. Execute starts the call, and Read sorts out the result.
 * Transport errors, parse errors and Ok answers missing expected fields all become a RequestFail
 * instance of the request's ArgumentType, built by Failed. String requests get the raw body
 * instead. Only Ok answers are checked for missing fields, by IsComplete walking the JSON against
 * that type's properties.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.Json;
using Calvalin.BelroVex.Common.ApiDataModel;
using ResponseStatus = Calvalin.BelroVex.Common.Enums.ResponseStatus;
using RestSharp;
using RestSharp.Serialization.Json;

namespace Calvalin.BelroVex.Common.Requests
{
    /// <summary>
    /// Sends requests and hands each answer to its callback on a worker thread. A transport failure
    /// or an incomplete answer becomes a response with status RequestFail, never an exception.
    /// </summary>
    public class RequestExecutor
    {
        public static readonly RequestExecutor Instance = new RequestExecutor();

        private readonly RestClient _client = new RestClient();
        private readonly JsonDeserializer _deserializer = new JsonDeserializer();

        public void UpdateUserAgent()
        {
            var device = Container.Resolve<IDevice>();
            _client.UserAgent = string.Format("BelroVex ({0} {1}; {2})", device.OsName, device.OsVersion, device.Model);
        }

        public void Execute<T>(RequestWithCallback<T> request) where T : class
        {
            _client.ExecuteAsync(request, (response, handle) => request.Callback(Read<T>(response, request.ArgumentType)));
        }

        private T Read<T>(IRestResponse response, Type type) where T : class
        {
            // Falls back to the status text when RestSharp set no error message.
            if (!response.IsSuccessful)
                return Failed<T>(type, response.ErrorMessage ?? response.StatusDescription);
            if (type == typeof(string))
                return (T)(object)response.Content;
            try
            {
                // Malformed JSON throws here or in Parse and lands in the catch.
                var result = _deserializer.Deserialize<T>(response);
                using (var json = JsonDocument.Parse(response.Content))
                {
                    // T must derive from ApiResponse. An answer whose Status is not Ok is returned
                    // without the field check.
                    if (((ApiResponse)(object)result).Status != ResponseStatus.Ok || IsComplete(type, json.RootElement))
                        return result;
                }
                return Failed<T>(type, "Incomplete answer from the server");
            }
            catch (Exception e)
            {
                return Failed<T>(type, e.Message);
            }
        }

        private static T Failed<T>(Type type, string message) where T : class
        {
            if (type == typeof(string))
                return null;
            // ArgumentType needs a public parameterless constructor and must be T or derive from
            // it for the cast.
            var response = (ApiResponse)Activator.CreateInstance(type);
            response.Status = ResponseStatus.RequestFail;
            response.ErrorMessage = message;
            return (T)(object)response;
        }

        /// <summary>
        /// True when the JSON holds every publicly settable property of type that is not marked
        /// [IgnoreValidation], also in the objects and lists nested in it; a null value is present.
        /// </summary>
        private static bool IsComplete(Type type, JsonElement json)
        {
            // Each array item is checked against the same type.
            if (json.ValueKind == JsonValueKind.Array)
                return json.EnumerateArray().All(item => IsComplete(type, item));
            // Scalars, null and types outside Calvalin namespaces count as complete, which ends
            // the recursion.
            if (json.ValueKind != JsonValueKind.Object || type.Namespace == null || !type.Namespace.StartsWith("Calvalin"))
                return true;
            foreach (var property in type.GetProperties().Where(p => p.GetSetMethod() != null && !p.IsDefined(typeof(IgnoreValidationAttribute), true)))
            {
                var propertyType = property.PropertyType;
                var itemType = propertyType.IsGenericType && typeof(IList).IsAssignableFrom(propertyType) ? propertyType.GetGenericArguments()[0] : propertyType;
                JsonElement value;
                // Names must match exactly, case included. Example: property Items of List<Entry>,
                // Entry having Id, and JSON {"Items":[{"Id":1},{}]}: the second item lacks Id, so
                // the answer fails as incomplete.
                if (!json.TryGetProperty(property.Name, out value) || !IsComplete(itemType, value))
                    return false;
            }
            return true;
        }
    }
}
