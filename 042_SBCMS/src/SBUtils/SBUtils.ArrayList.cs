// The library's object list is .NET's ArrayList. The units import System.Collections beside
// SBUtils and name it plainly; this alias lets those that import only SBUtils find it too.
global using ArrayList = System.Collections.ArrayList;
