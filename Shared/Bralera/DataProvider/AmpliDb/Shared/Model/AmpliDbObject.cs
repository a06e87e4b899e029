using System;
using System.ComponentModel.DataAnnotations;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>
/// Base of every stored record: keyed by Guid, stamped on insert and update, and soft-deleted
/// through IsDeleted and DeletionTimestamp.
/// </summary>
public abstract class AmpliDbObject
{
    [Key]
    public Guid Guid { get; set; }

    public int Id { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime CreateDate { get; set; }

    public DateTime UpdateDate { get; set; }

    public DateTime? DeletionTimestamp { get; set; }
}
