/*
 * Renders a Bootstrap language dropdown whose button shows the flag and name of the localization
 * service's current language, with one menu link per supported language. Each link's href carries
 * a lang query parameter. Clicking a link first sets the language on the service, then forces a
 * full reload of the same URL with that parameter. The CSS is emitted as raw markup after the
 * dropdown on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NorraRia.Datas.Common.Services.Interfaces;

namespace SybeVik.Components.Shared
{
    public class LanguageSelector : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private ILocalizationService L { get; set; }

        /// <summary>
        /// The active rule styles the class that BuildRenderTree adds to the current language's
        /// entry.
        /// </summary>
        private const string Styles =
            "<style>\n" +
            "    .language-selector {\n" +
            "        margin: 0 10px;\n" +
            "    }\n\n" +
            "    .flag-emoji {\n" +
            "        font-size: 1.2em;\n" +
            "        margin-right: 8px;\n" +
            "    }\n\n" +
            "    .dropdown-item.active {\n" +
            "        background-color: var(--bs-primary);\n" +
            "        color: white;\n" +
            "    }\n\n" +
            "    .dropdown-item.active .flag-emoji {\n" +
            "        filter: brightness(1.2);\n" +
            "    }\n" +
            "</style>";

        /// <summary>
        /// Sequence numbers are fixed constants so Blazor can diff renders; the loop reuses 19 to
        /// 29 for every entry, which is how repeated content is numbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "language-selector");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dropdown");

            // Toggle button showing the current language
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-sm btn-outline-secondary dropdown-toggle");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "id", "languageDropdown");
            // Opening and closing the menu is left to Bootstrap's script through this attribute;
            // the component keeps no open state.
            builder.AddAttribute(8, "data-bs-toggle", "dropdown");
            builder.AddAttribute(9, "aria-expanded", "false");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "flag-emoji");
            builder.AddContent(12, GetFlagEmoji(L.CurrentLanguage));
            builder.CloseElement();
            builder.AddContent(13, " ");
            builder.AddContent(14, GetCurrentLanguageName());
            builder.CloseElement();

            builder.AddMarkupContent(15, "\n        ");

            // One menu entry per supported language
            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "dropdown-menu");
            builder.AddAttribute(18, "aria-labelledby", "languageDropdown");
            foreach (var lang in L.GetSupportedLanguages())
            {
                builder.OpenElement(19, "li");
                builder.OpenElement(20, "a");
                // The match is exact string equality with the current language, so an entry whose
                // key differs only in case is not marked active.
                builder.AddAttribute(21, "class", "dropdown-item " + (L.CurrentLanguage == lang.Key ? "active" : ""));
                // The href still holds the target URL, but on click the default navigation is
                // suppressed and ChangeLanguage does the navigation.
                builder.AddAttribute(22, "href", GetUrlWithLanguage(lang.Key));
                // Each iteration's lambda captures its own lang, so each entry passes its own key.
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeLanguage(lang.Key)));
                builder.AddEventPreventDefaultAttribute(24, "onclick", true);
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "flag-emoji");
                builder.AddContent(27, GetFlagEmoji(lang.Key));
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n                        ");
                builder.AddContent(29, lang.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(30, "\n\n");
            builder.AddMarkupContent(31, Styles);
        }

        /// <summary>
        /// The service is updated before navigating, and forceLoad makes the browser reload the
        /// page rather than route inside the app.
        /// </summary>
        private async Task ChangeLanguage(string language)
        {
            // Change language in service
            await L.SetLanguageAsync(language);

            // Navigate to the same URL with new language parameter
            // This forces a full reload to ensure all components reload their translations
            NavigationManager.NavigateTo(GetUrlWithLanguage(language), forceLoad: true);
        }

        /// <summary>
        /// Rebuilds the current URL with lang set or replaced and other parameters kept; for
        /// example /page?lang=en&amp;x=1 with "de" gives /page?lang=de&amp;x=1.
        /// GetLeftPart(UriPartial.Path) drops any fragment.
        /// </summary>
        private string GetUrlWithLanguage(string language)
        {
            var uri = new Uri(NavigationManager.Uri);
            var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
            queryParams["lang"] = language;

            var query = queryParams.ToString();
            return uri.GetLeftPart(UriPartial.Path) + (string.IsNullOrEmpty(query) ? "" : "?" + query);
        }

        /// <summary>
        /// Lowercasing makes the match case-insensitive, so "FR" also gets the French flag; any
        /// unlisted code gets the globe.
        /// </summary>
        private string GetFlagEmoji(string languageCode)
        {
            // Map language codes to country flag emojis
            return languageCode.ToLower() switch
            {
                "fr" => "🇫🇷",
                "en" => "🇬🇧",
                "es" => "🇪🇸",
                "de" => "🇩🇪",
                _ => "🌐"
            };
        }

        /// <summary>
        /// For example, a current language "pt" missing from the supported list is shown as "PT".
        /// </summary>
        private string GetCurrentLanguageName()
        {
            var supportedLanguages = L.GetSupportedLanguages();

            // Vérifier si la langue actuelle est dans la liste
            if (!supportedLanguages.ContainsKey(L.CurrentLanguage))
                return L.CurrentLanguage.ToUpper(); // Fallback sur le code de langue

            // Langue trouvée, retourner le nom affiché
            return supportedLanguages[L.CurrentLanguage];
        }
    }
}
