/*
 * Declares the plain data holders an encoder works on: an option set, per-position optimum
 * records, length-coder probability tables, range-coder output state, a snapshot of the model, and
 * the main encoder object that owns them. No class here has behaviour beyond constructors. Those
 * constructors allocate arrays at fixed sizes, so indexing needs no null checks or growth.
 * litProbs in the encoder and in the save-state, plus the output buffer's data, are not allocated
 * by any constructor here and stay null until assigned.
 */
namespace SBLzmaEnc
{
using System;

using SBLzmaCommon;

public class Unit
{
}

public class TElLzmaEncProps
{
	public int level;
	public UInt32 dictSize;
	public UInt64 reduceSize;

	public int lc;
	public int lp;
	public int pb;


	public int algo;
	public int fb;

	public int btMode;
	public int numHashBytes;
	public UInt32 mc;
	public Boolean writeEndMark;
	public int numThreads;
	
	
	/// <summary>
	/// Copies each of the thirteen fields one by one. All of them are value types, so the copy
	/// shares no state with v. A null v throws NullReferenceException.
	/// </summary>
	public TElLzmaEncProps(TElLzmaEncProps v)
	{
		level = v.level;
		dictSize = v.dictSize;
		reduceSize = v.reduceSize;
		lc = v.lc;
		lp = v.lp;
		pb = v.pb;
		algo = v.algo;
		fb = v.fb;
		btMode = v.btMode;
		numHashBytes = v.numHashBytes;
		mc = v.mc;
		writeEndMark = v.writeEndMark;
		numThreads = v.numThreads;

	}
	
	/// <summary>
	/// Applies no defaults: every number starts at zero and writeEndMark at false, so callers must
	/// fill in real settings.
	/// </summary>
	public TElLzmaEncProps()
	{
	
	}
}



class TElOptimal
{
	public UInt32 price;

	public UInt32 state;
	public bool prev1IsChar;
	public Int32 prev2;

	public UInt32 posPrev2;
	public UInt32 backPrev2;

	public UInt32 posPrev;
	public UInt32 backPrev;
	/// <summary>
	/// Each record gets its own four-entry array, so records never share backs.
	/// </summary>
	public UInt32[] backs = new UInt32[4]; 
};


class TElLenEnc
{        
    internal UInt32[] choice;
    internal UInt32[] choice2;
    internal UInt32[] low;
    internal UInt32[] mid;
    internal UInt32[] high;
     
    /// <summary>
    /// choice and choice2 are one-element arrays rather than scalars. low and mid hold 128 entries
    /// each, high holds 256.
    /// </summary>
    internal TElLenEnc()
    {
    	choice = new UInt32[1]; 
    	choice2 = new UInt32[1];
    	low = new UInt32[128]; 
    	mid = new UInt32[128]; 
    	high = new UInt32[256];
    }
};


class TElLenPriceEnc
{
  public TElLenEnc p;
  public UInt32 tableSize;
  public UInt32[][] prices;
  public UInt32[] counters = new UInt32[16];
  
  /// <summary>
  /// Builds a fresh length coder and 16 price rows of 272 entries each. counters has 16 entries,
  /// one per row.
  /// </summary>
  public TElLenPriceEnc()
  {
  	p = new TElLenEnc();
  	this.prices = new UInt32[16][];
  	for(int i=0; i<prices.Length; ++i)
  	{
  		this.prices[i] = new UInt32[272];
  	}
  }
};



class TElRangeEnc
{
  internal UInt32 range;
  internal Byte cache;
  internal UInt64 low;
  internal UInt64 cacheSize;
  internal Int32 buf;
  internal Int32 bufLim;
  internal Byte[] bufBase;
  internal ISeqOutStream outStream;
  internal UInt64 processed;
  internal Int32 res;

};

class TElSaveState
{
  public UInt32[] litProbs;
 
  public UInt32 state;
  public UInt32[] reps = new UInt32[4];
  /// <summary>
  /// These tables are rectangular arrays, while the encoder holds isMatch, isRep0Long and
  /// posSlotEncoder as jagged arrays of the same shape. Moving data between the two needs
  /// element-by-element loops, not a single array copy.
  /// </summary>
  public UInt32[,] isMatch = new UInt32[12, 16];
  public UInt32[] isRep = new UInt32[12];
  public UInt32[] isRepG0 = new UInt32[12];
  public UInt32[] isRepG1 = new UInt32[12];
  public UInt32[] isRepG2 = new UInt32[12];
  public UInt32[,] isRep0Long = new UInt32[12, 16];
  public UInt32[,] posSlotEncoder = new UInt32[ 4, 64 ];
  public UInt32[] posEncoders = new UInt32[114];
  public UInt32[] posAlignEncoder = new UInt32[16];
  public TElLenPriceEnc lenEnc;
  public TElLenPriceEnc repLenEnc;
  
  /// <summary>
  /// Allocates its own length coders, so a snapshot never aliases the encoder's live ones.
  /// </summary>
  public TElSaveState()
  {
  	lenEnc = new TElLenPriceEnc();
  	repLenEnc = new TElLenPriceEnc();
  }
};

class TElLzmaEnc
{ 
  public Object matchFinderObj;
  public IMatchFinder matchFinder;
  
  public UInt32 optimumEndIndex;
  public UInt32 optimumCurrentIndex;
  
  public UInt32 longestMatchLength;
  public UInt32 numPairs;
  public UInt32 numAvail;
  public UInt32 numFastBytes;
  public UInt32 additionalOffset;
  public UInt32[] reps;
  
  public UInt32 state;

  public UInt32 lc, lp, pb;
  public UInt32 lpMask, pbMask, lclp;
  public UInt32[] litProbs;
  
  public bool fastMode;
  public bool writeEndMark;
  public bool finished;
  public bool multiThread;
  public bool needInit;

  public UInt64 nowPos64;
  public UInt32 matchPriceCount;
  public UInt32 alignPriceCount;

  public UInt32 distTableSize;
  
  public UInt32 dictSize;
  public Int32 res;
  public TElRangeEnc rc;

  public Boolean mtMode;
  public TElMatchFinderMt matchFinderMt;
  public TElMatchFinder matchFinderBase;
  public byte[] pad; // alignement
  
  public byte[] g_FastPos;
  public uint[] ProbPrices;
  
  public TElOptimal[] opt;
  public uint[] matches;

  public UInt32[][] isMatch;
  public UInt32[] isRep;
  public UInt32[] isRepG0;
  public UInt32[] isRepG1;
  public UInt32[] isRepG2;
  public UInt32[][] isRep0Long;
  
  public UInt32[,] posSlotPrices;
  public UInt32[,] distancesPrices;
  public UInt32[] alignPrices;

  public UInt32[][] posSlotEncoder;
  public UInt32[] posEncoders;
  public UInt32[] posAlignEncoder;

  public byte[] pad2;

public TElLenPriceEnc lenEnc;
  public TElLenPriceEnc repLenEnc;  

  public TElSaveState saveState;

  
  public TElLzmaEnc()
  {
  	reps = new UInt32[4];
  	pad = new byte[128];
  	// Holds 4096 optimum records, each constructed in the loop at the end of the constructor so
  	// every slot is non-null.
  	opt = new TElOptimal[4096];
  	posSlotPrices = new UInt32[4, 64];
  	distancesPrices = new UInt32[4, 128];
  	alignPrices = new UInt32[16];
  	pad2 = new byte[128];
  	matchFinder = new IMatchFinder();
  	rc = new TElRangeEnc();
  	matchFinderMt = new TElMatchFinderMt();
  	matchFinderBase = new TElMatchFinder();
  	lenEnc = new TElLenPriceEnc();
  	repLenEnc = new TElLenPriceEnc();
  	saveState = new TElSaveState();
  	ProbPrices = new UInt32[128];
  	matches = new UInt32[548];
    
  	isRep = new UInt32[12];
  	isRepG0 = new UInt32[12];
  	isRepG1 = new UInt32[12];
  	isRepG2 = new UInt32[12];
  	posAlignEncoder = new UInt32[16];
  	posEncoders = new UInt32[114];
  	g_FastPos = new byte[2048];
    
  	// A jagged allocation creates only the outer array, so each row is allocated separately: 12
  	// rows of 16, then 4 rows of 64.
  	isMatch = new UInt32[12][];
  	for(int i=0; i<isMatch.Length; ++i)	isMatch[i] = new UInt32[16];
  	isRep0Long = new UInt32[12][];
  	for(int i=0; i<isRep0Long.Length; ++i)	isRep0Long[i] = new UInt32[16];
  	posSlotEncoder = new UInt32[4][];
  	for(int i=0; i<posSlotEncoder.Length; ++i)	posSlotEncoder[i] = new UInt32[64];
  
  	for(int i=0; i<4096; ++i)
  		opt[i] = new TElOptimal();
  }

};


class TElSeqOutStreamBuf
{
  public ISeqOutStream funcTable;
  public Byte[] data;
  public Int32 dataPos;
  public UInt32 rem;
  public Boolean overflow;
  /// <summary>
  /// Leaves data null and dataPos, rem and overflow at zero or false.
  /// </summary>
  public TElSeqOutStreamBuf()
  {
  }
  
}

}
