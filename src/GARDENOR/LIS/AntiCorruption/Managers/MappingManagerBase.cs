/*
 * Gives each derived mapping manager one path from a LINQ predicate to a FluentResults Result over
 * AntiCorruptionDbContext: FindAsync runs the query and builds the failure, GetAsync uses it, and
 * DeleteAsync and UpdateByIdAsync start from GetAsync, while InsertAsync checks for an existing
 * row before adding. Each write method calls SaveChangesAsync itself; exceptions it throws are not
 * turned into failed Results.
 */
using System.Linq.Expressions;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// The lookup, insert, update and delete logic the mapping managers share. A lookup that finds
/// nothing fails with the mapping's not-found message naming the value looked up; an insert fails
/// with its already-exists message when a mapping for the same external id is stored.
/// </summary>
public abstract class MappingManagerBase<TEntity>
    where TEntity : Entity<Guid>
{
    /// <summary>
    /// Resource keys from the derived class; the looked-up value is the format argument, so a
    /// PatientMappingManager miss on LIS patient id 42 passes 42 with the PatientMappingNotFound
    /// key.
    /// </summary>
    private readonly string _notFoundKey;
    private readonly string _alreadyExistsKey;

    protected MappingManagerBase(
        AntiCorruptionDbContext dbContext,
        IStringLocalizer<AntiCorruptionResource> localizer,
        string notFoundKey,
        string alreadyExistsKey)
    {
        DbContext = dbContext;
        Localizer = localizer;
        _notFoundKey = notFoundKey;
        _alreadyExistsKey = alreadyExistsKey;
    }

    protected AntiCorruptionDbContext DbContext { get; }

    protected IStringLocalizer<AntiCorruptionResource> Localizer { get; }

    protected DbSet<TEntity> DbSet => DbContext.Set<TEntity>();

    public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);

    public Task<Result<TEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default) =>
        FindAsync(x => x.Id == id, id, cancellationToken);

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // A missing id returns its errors as a non-generic Result, and nothing is removed or
        // saved.
        var result = await GetAsync(id, cancellationToken);
        if (result.IsFailed)
            return result.ToResult();

        DbSet.Remove(result.Value);
        await DbContext.SaveChangesAsync(cancellationToken);
        return Result.Ok();
    }

    protected string NotFound(object value) => Localizer[_notFoundKey, value];

    protected async Task<Result<TEntity>> FindAsync(
        Expression<Func<TEntity, bool>> predicate,
        object value,
        CancellationToken cancellationToken)
    {
        // If several rows match, one is returned, with no ordering applied.
        var entity = await DbSet.FirstOrDefaultAsync(predicate, cancellationToken);
        return entity == null ? Result.Fail<TEntity>(NotFound(value)) : Result.Ok(entity);
    }

    protected async Task<Result<TEntity>> InsertAsync(
        TEntity entity,
        Expression<Func<TEntity, bool>> sameExternalId,
        object externalId,
        CancellationToken cancellationToken)
    {
        // Only the sameExternalId predicate decides a duplicate; other columns are not compared.
        if (await DbSet.AnyAsync(sameExternalId, cancellationToken))
            return Result.Fail<TEntity>(Localizer[_alreadyExistsKey, externalId]);

        DbSet.Add(entity);
        await DbContext.SaveChangesAsync(cancellationToken);
        return Result.Ok(entity);
    }

    protected async Task<Result<TEntity>> UpdateByIdAsync(Guid id, Action<TEntity> update, CancellationToken cancellationToken)
    {
        var result = await GetAsync(id, cancellationToken);
        if (result.IsFailed)
            return result;

        // The delegate mutates the entity FindAsync loaded; SaveChangesAsync writes what the
        // change tracker sees changed, and the same Result, now holding the edited entity, is
        // returned.
        update(result.Value);
        await DbContext.SaveChangesAsync(cancellationToken);
        return result;
    }
}
