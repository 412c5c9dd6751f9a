// INTERIM (lead, 2026-12-13): empty counting dummies for the declaration-level names still missing, so that
// `-p:WithController=true` shows the method-body errors. Each line goes when the real type is written; this
// file is deleted before the controller joins the default build.
