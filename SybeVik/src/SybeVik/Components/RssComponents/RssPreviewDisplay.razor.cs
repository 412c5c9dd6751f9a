using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Shared;

namespace SybeVik.Components.RssComponents
{
    public partial class RssPreviewDisplay : ComponentBase
    {
        /// <summary>
        /// Collection des items de preview à afficher
        /// </summary>
        [Parameter] public List<PreviewItem>? PreviewItems { get; set; }

        /// <summary>
        /// Callback quand la collection change
        /// </summary>
        [Parameter] public EventCallback<List<PreviewItem>?> PreviewItemsChanged { get; set; }

        /// <summary>
        /// État de chargement de la preview
        /// </summary>
        [Parameter] public bool IsLoading { get; set; }

        /// <summary>
        /// Nombre total d'items disponibles (pour la pagination)
        /// </summary>
        [Parameter] public int TotalItems { get; set; }

        /// <summary>
        /// Callback pour charger plus d'items (pagination)
        /// </summary>
        [Parameter] public EventCallback OnLoadMore { get; set; }

        /// <summary>
        /// Message à afficher quand aucun item
        /// </summary>
        [Parameter] public string? EmptyMessage { get; set; }

        [Inject] private ILocalizationService LocalizationService { get; set; } = null!;

        /// <summary>
        /// Must be "list", "cards" or "compact" to match the markup; any other value renders no
        /// items.
        /// </summary>
        private string ViewMode { get; set; } = "list"; // list, cards, compact
        private bool IsLoadingMore { get; set; } = false;
        private HashSet<PreviewItem> DebugOpenItems { get; set; } = new();

        /// <summary>
        /// Debug d'un item de preview
        /// </summary>
        [Parameter] public bool ShowDebugInfo { get; set; }

        /// <summary>
        /// Récupère le titre d'un item
        /// </summary>
        private string? GetItemTitle(PreviewItem item)
        {
            // Null when Fields is null or the key is missing; other values are shown through
            // ToString.
            return item.Fields?.GetValueOrDefault("title")?.ToString();
        }

        /// <summary>
        /// Récupère la description d'un item
        /// </summary>
        private string? GetItemDescription(PreviewItem item)
        {
            return item.Fields?.GetValueOrDefault("description")?.ToString();
        }

        /// <summary>
        /// Récupère la date d'un item
        /// </summary>
        private DateTime? GetItemDate(PreviewItem item)
        {
            var dateStr = item.Fields?.GetValueOrDefault("pubDate")?.ToString();
            // A missing or unparseable pubDate gives null, so no date badge or cell is shown.
            if (DateTime.TryParse(dateStr, out var date))
            {
                return date;
            }
            return null;
        }

        /// <summary>
        /// Récupère le lien d'un item
        /// </summary>
        private string? GetItemLink(PreviewItem item)
        {
            // Trimming first means a whitespace-only link counts as empty and returns null.
            var link = item.Fields?.GetValueOrDefault("link")?.ToString()?.Trim();
            if (string.IsNullOrEmpty(link))
            {
                return null;
            }

            // Only absolute http or https links are returned, so the markup never gets an href
            // with another scheme or a relative path; anything else yields null and the title
            // renders as plain text.
            if (Uri.TryCreate(link, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return link;
            }

            return null;
        }

        /// <summary>
        /// Récupère l'auteur d'un item
        /// </summary>
        private string? GetItemAuthor(PreviewItem item)
        {
            return item.Fields?.GetValueOrDefault("author")?.ToString();
        }

        /// <summary>
        /// Récupère la catégorie d'un item
        /// </summary>
        private string? GetItemCategory(PreviewItem item)
        {
            return item.Fields?.GetValueOrDefault("category")?.ToString();
        }

        /// <summary>
        /// Récupère l'image d'un item (si disponible)
        /// </summary>
        private string? GetItemImage(PreviewItem item)
        {
            // Order sets priority: the first field holding a usable value wins, even if later
            // fields also have one.
            var imageFields = new[] { "image", "thumbnail", "enclosure", "media:thumbnail" };
            
            foreach (var field in imageFields)
            {
                var imageUrl = item.Fields?.GetValueOrDefault(field)?.ToString();
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    // Vérifier que c'est bien une URL d'image
                    if (imageUrl.StartsWith("http") || imageUrl.StartsWith("//"))
                    {
                        return imageUrl;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Toggle debug pour un item
        /// </summary>
        private void ToggleItemDebug(PreviewItem item)
        {
            if (DebugOpenItems.Contains(item))
            {
                DebugOpenItems.Remove(item);
            }
            else
            {
                DebugOpenItems.Add(item);
            }
        }

        /// <summary>
        /// Vérifie si le debug d'un item est ouvert
        /// </summary>
        private bool IsItemDebugOpen(PreviewItem item)
        {
            return DebugOpenItems.Contains(item);
        }

        /// <summary>
        /// Charge plus d'items
        /// </summary>
        private async Task LoadMore()
        {
            // Rendering before the await shows the spinner and disables the button while the
            // callback runs.
            IsLoadingMore = true;
            StateHasChanged();
            
            await OnLoadMore.InvokeAsync();
            
            IsLoadingMore = false;
            StateHasChanged();
        }
    }
}
