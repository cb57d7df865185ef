// A renamed namespace the PAdES files import and that holds nothing they use; declaring it lets
// the imports stand.
namespace ZalreNo { }
namespace ZalreNo.PDF { }
namespace ZalreNo.PKI { }
