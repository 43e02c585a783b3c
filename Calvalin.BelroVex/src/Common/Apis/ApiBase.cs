using System;
using System.Globalization;
using Calvalin.BelroVex.Common.Requests;
using Calvalin.Ixtarel.Logic.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Posts form fields to the actions of one part of the server: BaseUrl + part + action + ".asp".
    /// </summary>
    public abstract class ApiBase
    {
        private readonly RequestExecutor _executor;
        private readonly string _part;

        protected ApiBase(RequestExecutor executor, string part)
        {
            _executor = executor;
            _part = part;
        }

        /// <summary>
        /// Null values are left out; numbers go in the invariant culture, enums by name.
        /// </summary>
        protected void Post<T>(string action, Action<T> callback, params (string Name, object Value)[] fields) where T : class
        {
            var request = new RequestWithCallback<T>(ServerUrl.BaseUrl + _part + action + ".asp", callback);
            foreach (var field in fields)
            {
                var formattable = field.Value as IFormattable;
                request.AddOptionalParameter(field.Name, formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : field.Value);
            }
            _executor.Execute(request);
        }
    }
}
