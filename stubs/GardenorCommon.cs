// Stand-in for the maker's common library (gardenor.lims result DTOs and the configuration service
// contracts): only the members this project calls, written from its callers.
using FluentResults;
using GARDENOR.Common.ServiceContracts.Configuration;
using Microsoft.Extensions.Configuration;
using System.Text.Json.Serialization;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;

namespace gardenor.lims
{
    public class ReasonDto : IError
    {
        public string Message { get; set; } = string.Empty;

        [JsonIgnore]
        public Dictionary<string, object> Metadata { get; } = new();

        [JsonIgnore]
        public List<IError> Reasons { get; } = new();
    }

    public class ResultDto
    {
        public bool IsSuccess { get; set; }

        public bool IsFailed => !IsSuccess;

        public List<ReasonDto> Errors { get; set; } = new();
    }

    public class ResultDto<T> : ResultDto
    {
        public T Value { get; set; } = default!;
    }

    public static class ResultDtoExtensions
    {
        public static ResultDto ToResultDto(this Result result) =>
            new() { IsSuccess = result.IsSuccess, Errors = ToReasons(result.Errors) };

        public static ResultDto<T> ToResultDto<T>(this Result<T> result) =>
            new()
            {
                IsSuccess = result.IsSuccess,
                Errors = ToReasons(result.Errors),
                Value = result.IsSuccess ? result.Value : default!
            };

        private static List<ReasonDto> ToReasons(List<IError> errors) =>
            errors.Select(e => new ReasonDto { Message = e.Message }).ToList();
    }
}

namespace GARDENOR.Common.ServiceContracts.Configuration
{
    public interface IConfigurationAppService : IApplicationService
    {
        Task<gardenor.lims.ResultDto<string>> GetConfigurationAsync(string key);
    }

    public interface IConfigurationCoreService
    {
        Task<string?> GetConfigurationValueAsync(string key);
    }

    /// <summary>Reads the key from the host's configuration; null when it is absent.</summary>
    public class ConfigurationCoreService : IConfigurationCoreService, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public ConfigurationCoreService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<string?> GetConfigurationValueAsync(string key) => Task.FromResult(_configuration[key]);
    }
}
