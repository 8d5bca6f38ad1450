// Stand-in for ABP's auto API controllers (Volo.Abp.AspNetCore.Mvc), which are not served here:
// POST /api/app/{service}/{method} for every interface that extends IApplicationService. The body is a
// JSON object with one property per parameter; the answer is the method's result as JSON.
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Services;

namespace Volo.Abp.AspNetCore.Mvc;

public static class AutoApiRoutes
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static IEndpointRouteBuilder MapAutoApiRoutes(this IEndpointRouteBuilder endpoints)
    {
        var routes = new Dictionary<string, (Type Service, MethodInfo Method)>(StringComparer.OrdinalIgnoreCase);
        foreach (var service in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes)
                     .Where(t => t.IsInterface && !t.IsGenericTypeDefinition && t != typeof(IApplicationService)
                                 && typeof(IApplicationService).IsAssignableFrom(t)))
        {
            var serviceName = KebabCase(Regex.Replace(service.Name.Substring(1), "(AppService|Service)$", ""));
            foreach (var method in service.GetInterfaces().Append(service).SelectMany(i => i.GetMethods()))
            {
                routes.TryAdd($"{serviceName}/{KebabCase(Regex.Replace(method.Name, "Async$", ""))}", (service, method));
            }
        }

        // ABP's auto API controllers pick the HTTP verb from the method-name prefix (Get, Create,
        // Update, Delete), drop that prefix from the route, and bind ids and simple values from
        // the URL. This stub answers POST for every method at its full kebab-cased name and binds
        // only from body properties.
        endpoints.MapPost("/api/app/{service}/{method}", async (HttpContext context, string service, string method) =>
        {
            if (!routes.TryGetValue($"{service}/{method}", out var route))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            using var body = await ReadBodyAsync(context.Request);
            var arguments = route.Method.GetParameters().Select(p => BindParameter(p, body, context)).ToArray();
            var target = context.RequestServices.GetRequiredService(route.Service);

            object? result;
            try
            {
                result = route.Method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // ABP's exception filter turns a thrown exception into a JSON error response, but
                // this stub rethrows the service's own exception to the host.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }

            if (result is Task task)
            {
                await task;
                result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result")!.GetValue(task) : null;
            }

            await context.Response.WriteAsJsonAsync(result, result?.GetType() ?? typeof(object), JsonOptions);
        });
        return endpoints;
    }

    private static string KebabCase(string name) =>
        Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.OfType<Type>();
        }
    }

    private static async Task<JsonDocument?> ReadBodyAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync(request.HttpContext.RequestAborted);
        return string.IsNullOrWhiteSpace(text) ? null : JsonDocument.Parse(text);
    }

    private static object? BindParameter(ParameterInfo parameter, JsonDocument? body, HttpContext context)
    {
        if (parameter.ParameterType == typeof(CancellationToken))
        {
            return context.RequestAborted;
        }

        if (body?.RootElement.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in body.RootElement.EnumerateObject())
            {
                if (string.Equals(property.Name, parameter.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return property.Value.Deserialize(parameter.ParameterType, JsonOptions);
                }
            }
        }

        if (parameter.HasDefaultValue && parameter.DefaultValue is not null and not DBNull)
        {
            return parameter.DefaultValue;
        }

        return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
    }
}
