// Stand-in support for the Mobage platform SDK: settles the Convert name clash (gaps-outside.md 0c). The game files
// import both System and Mobage and call System.Convert unqualified; this alias beats both imports. Compiled into the
// game project, not into Stubs.
global using Convert = System.Convert;
