/*
 * Gives history entries a combined id, creation time and document type.
 */
using Alvevo.Arclight.Base.Core.Enums;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo {
    public interface IHistoryData {
        string HistoryComboId { get; }
        DateTime CreatedAt { get; }
        DocumentTypeEnum DocumentType { get; }
    }
}
