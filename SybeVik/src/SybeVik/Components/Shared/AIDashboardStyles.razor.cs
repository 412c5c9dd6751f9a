/*
 * Writes a fixed block of CSS rules into the rendered page as a single raw style element. It has
 * no parameters, fields or logic, so every render produces identical output. The rules cover chart
 * containers and bars, progress bars, metric cards, badges, alerts, period buttons, loading and
 * empty states, along with keyframe animations and a narrow-screen media query. A style element is
 * not scoped, so these rules apply to the whole page wherever the component is placed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SybeVik.Components.Shared;

/// <summary>
/// Styles CSS pour le AI Usage Dashboard - Version SSR compatible
/// CSS intégré directement pour éviter les problèmes de chargement CSS en mode SSR
/// </summary>
public class AIDashboardStyles : ComponentBase
{
    /// <summary>
    /// Builds the render tree directly in C# instead of Razor markup, producing exactly one frame.
    /// The sequence number 0 is a literal constant, as Blazor's diffing expects, and with a single
    /// frame there is nothing else to keep in order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // AddMarkupContent inserts the string as raw HTML rather than encoded text, so the browser
        // parses a real style element. In this verbatim string each doubled quote becomes one
        // quote in the font-family names. The @ in @keyframes needs no escaping here because this
        // is plain C#, not Razor syntax. Under the 768px media query the chart container shrinks
        // from 250px to 200px high.
        __builder.AddMarkupContent(0, @"<style>
/* CSS inline - Solution de contournement pour éviter les problèmes de chargement en Blazor SSR */

/* Animations CSS pour les graphiques SSR */
.ai-chart-container {
    position: relative;
    height: 250px;
    background: linear-gradient(135deg, #f9fafb 0%, #f3f4f6 100%);
    border-radius: 8px;
    padding: 1rem;
}

.ai-chart-bar {
    transition: opacity 0.2s ease-in-out, transform 0.2s ease-in-out;
    cursor: pointer;
}

.ai-chart-bar:hover {
    opacity: 1 !important;
    filter: brightness(1.1);
    transform: scaleY(1.02);
    transform-origin: bottom;
}

/* Animation des progress bars */
.ai-progress-bar {
    animation: aiProgressSlide 1s ease-out;
    transition: width 0.3s ease-out;
}

@keyframes aiProgressSlide {
    from {
        width: 0;
        opacity: 0;
    }
    to {
        opacity: 1;
    }
}

/* Styles pour le SVG */
.ai-dashboard svg text {
    user-select: none;
    font-family: -apple-system, BlinkMacSystemFont, ""Segoe UI"", Roboto, ""Helvetica Neue"", Arial, sans-serif;
}

.ai-dashboard svg line {
    stroke-dasharray: 2 2;
}

.ai-usage-breakdown {
    background: white;
}

.ai-usage-breakdown .progress {
    background-color: #f8f9fa;
    height: 24px;
    border-radius: 12px;
    overflow: hidden;
}

.ai-usage-breakdown .progress-bar {
    display: flex;
    align-items: center;
    justify-content: center;
    font-weight: 600;
    font-size: 0.75rem;
    color: white;
    text-shadow: 0 1px 2px rgba(0,0,0,0.2);
}

/* Cartes de métriques */
.ai-metric-card {
    transition: transform 0.2s ease-out, box-shadow 0.2s ease-out;
}

.ai-metric-card:hover {
    transform: translateY(-2px);
    box-shadow: 0 8px 16px rgba(0,0,0,0.1) !important;
}

/* Icônes wrapper */
.ai-icon-wrapper {
    width: 60px;
    height: 60px;
    display: flex;
    align-items: center;
    justify-content: center;
    border-radius: 12px;
}

/* Tableau détaillé */
.ai-dashboard table tbody tr {
    transition: background-color 0.15s ease-out;
}

.ai-dashboard table tbody tr:hover {
    background-color: #f8f9fa;
}

/* Badges */
.ai-provider-badge {
    font-size: 0.75rem;
    padding: 0.25rem 0.5rem;
    border-radius: 6px;
    font-weight: 600;
}

/* Alertes */
.ai-alert {
    animation: aiAlertSlide 0.5s ease-out;
}

@keyframes aiAlertSlide {
    from {
        opacity: 0;
        transform: translateY(-10px);
    }
    to {
        opacity: 1;
        transform: translateY(0);
    }
}

/* Switch auto-refresh */
.ai-refresh-switch .form-check-input:checked {
    background-color: #0d6efd;
    border-color: #0d6efd;
}

/* Boutons période */
.ai-period-btn {
    transition: all 0.2s ease-out;
}

.ai-period-btn:not(.btn-primary):hover {
    transform: translateY(-1px);
    box-shadow: 0 2px 4px rgba(0,0,0,0.1);
}

/* Graphique SVG Grid */
.ai-svg-grid line {
    animation: aiGridFade 1s ease-out;
}

@keyframes aiGridFade {
    from {
        opacity: 0;
    }
    to {
        opacity: 1;
    }
}

/* Responsive */
@media (max-width: 768px) {
    .ai-chart-container {
        height: 200px;
    }

    .ai-dashboard .row > div {
        margin-bottom: 1rem;
    }
}

/* État de chargement */
.ai-loading-overlay {
    position: absolute;
    top: 0;
    left: 0;
    right: 0;
    bottom: 0;
    background: rgba(255,255,255,0.9);
    display: flex;
    align-items: center;
    justify-content: center;
    z-index: 10;
}

/* Empty state */
.ai-empty-state {
    text-align: center;
    padding: 3rem 2rem;
    background: #f9fafb;
    border-radius: 12px;
    border: 2px dashed #e5e7eb;
}

.ai-empty-icon {
    font-size: 3rem;
    color: #d1d5db;
    margin-bottom: 1rem;
}
</style>");
    }
}
