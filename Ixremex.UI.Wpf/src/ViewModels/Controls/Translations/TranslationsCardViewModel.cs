/*
 * Holds the fixed identifier, name and language of one translations card, plus its delete and edit
 * commands, all set once by the primary constructor.
 */
namespace Ixremex.UI.Wpf.ViewModels.Controls.Translations;

using System;

using global::Ixremex.UI.Wpf.Abstraction;

public class TranslationsCardViewModel(Guid translationsId, string name, string language, AsyncCommand deleteTranslations, AsyncCommand openTranslationsEdit)
{
    public Guid TranslationsId { get; } = translationsId;
    public string Name { get; } = name;
    public string Language { get; } = language;
    public AsyncCommand DeleteTranslations { get; } = deleteTranslations;
    public AsyncCommand OpenTranslationsEdit { get; } = openTranslationsEdit;
}
