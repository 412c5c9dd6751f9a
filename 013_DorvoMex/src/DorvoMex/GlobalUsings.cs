// The other spellings DorvoMex's files use for the core's names (PLAN section 2): the
// TELREVEXScheduler namespace is QuaviZo, TELREVEX/Telrevex/BraraLin types are the TVT/TVTools ones.
global using TELREVEXScheduler = QuaviZo;
global using TELREVEXAwesomiumParams = QuaviZo.sources.TVTAwesomiumParams;
