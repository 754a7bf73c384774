// Stand-in for outside code (the maker's Cdf framework), written from this library's calls.
namespace Agilent.Cdf.Api { }
