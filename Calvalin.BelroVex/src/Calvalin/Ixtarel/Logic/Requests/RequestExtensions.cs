/*
 * Extends RestSharp requests so parameters can be added fluently: a null value is skipped rather
 * than added, and each element of a sequence becomes its own parameter named with "[]" appended,
 * e.g. ids[]=1, ids[]=2.
 */
namespace Calvalin.Ixtarel.Logic.Requests
{
    using System.Collections;
    using RestSharp;

    public static class RequestExtensions
    {
        public static IRestRequest AddOptionalParameter(this IRestRequest request, string name, object value)
        {
            if (value != null)
            {
                return request.AddParameter(name, value);
            }
            
            return request;
        }
        
        public static IRestRequest AddArrayParameter(this IRestRequest request, string name, IEnumerable value)
        {
            foreach (var element in value)
            {
                request.AddParameter(name + "[]", element);
            }

            return request;
        }
    }
}
