// The core's registry classes NorraRia names as QuaviZo.sources types.
global using mapBoxItem = everyWhereDatabase.mapBoxItem;
