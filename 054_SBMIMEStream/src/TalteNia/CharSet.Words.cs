using System.Runtime.InteropServices;

namespace TalteNia
{
	/// <summary>
	/// The set's 1024 storage words, in element order (word k holds elements 64*k to 64*k+63), and
	/// the membership, equality and intersection that the other pieces use. The words are the only
	/// fields and are declared here in that order, so the operators walk them as one block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal partial struct CharSet
	{
		ulong Word0, Word1, Word2, Word3, Word4, Word5, Word6, Word7, Word8, Word9, Word10, Word11, Word12, Word13, Word14, Word15;
		ulong Word16, Word17, Word18, Word19, Word20, Word21, Word22, Word23, Word24, Word25, Word26, Word27, Word28, Word29, Word30, Word31;
		ulong Word32, Word33, Word34, Word35, Word36, Word37, Word38, Word39, Word40, Word41, Word42, Word43, Word44, Word45, Word46, Word47;
		ulong Word48, Word49, Word50, Word51, Word52, Word53, Word54, Word55, Word56, Word57, Word58, Word59, Word60, Word61, Word62, Word63;
		ulong Word64, Word65, Word66, Word67, Word68, Word69, Word70, Word71, Word72, Word73, Word74, Word75, Word76, Word77, Word78, Word79;
		ulong Word80, Word81, Word82, Word83, Word84, Word85, Word86, Word87, Word88, Word89, Word90, Word91, Word92, Word93, Word94, Word95;
		ulong Word96, Word97, Word98, Word99, Word100, Word101, Word102, Word103, Word104, Word105, Word106, Word107, Word108, Word109, Word110, Word111;
		ulong Word112, Word113, Word114, Word115, Word116, Word117, Word118, Word119, Word120, Word121, Word122, Word123, Word124, Word125, Word126, Word127;
		ulong Word128, Word129, Word130, Word131, Word132, Word133, Word134, Word135, Word136, Word137, Word138, Word139, Word140, Word141, Word142, Word143;
		ulong Word144, Word145, Word146, Word147, Word148, Word149, Word150, Word151, Word152, Word153, Word154, Word155, Word156, Word157, Word158, Word159;
		ulong Word160, Word161, Word162, Word163, Word164, Word165, Word166, Word167, Word168, Word169, Word170, Word171, Word172, Word173, Word174, Word175;
		ulong Word176, Word177, Word178, Word179, Word180, Word181, Word182, Word183, Word184, Word185, Word186, Word187, Word188, Word189, Word190, Word191;
		ulong Word192, Word193, Word194, Word195, Word196, Word197, Word198, Word199, Word200, Word201, Word202, Word203, Word204, Word205, Word206, Word207;
		ulong Word208, Word209, Word210, Word211, Word212, Word213, Word214, Word215, Word216, Word217, Word218, Word219, Word220, Word221, Word222, Word223;
		ulong Word224, Word225, Word226, Word227, Word228, Word229, Word230, Word231, Word232, Word233, Word234, Word235, Word236, Word237, Word238, Word239;
		ulong Word240, Word241, Word242, Word243, Word244, Word245, Word246, Word247, Word248, Word249, Word250, Word251, Word252, Word253, Word254, Word255;
		ulong Word256, Word257, Word258, Word259, Word260, Word261, Word262, Word263, Word264, Word265, Word266, Word267, Word268, Word269, Word270, Word271;
		ulong Word272, Word273, Word274, Word275, Word276, Word277, Word278, Word279, Word280, Word281, Word282, Word283, Word284, Word285, Word286, Word287;
		ulong Word288, Word289, Word290, Word291, Word292, Word293, Word294, Word295, Word296, Word297, Word298, Word299, Word300, Word301, Word302, Word303;
		ulong Word304, Word305, Word306, Word307, Word308, Word309, Word310, Word311, Word312, Word313, Word314, Word315, Word316, Word317, Word318, Word319;
		ulong Word320, Word321, Word322, Word323, Word324, Word325, Word326, Word327, Word328, Word329, Word330, Word331, Word332, Word333, Word334, Word335;
		ulong Word336, Word337, Word338, Word339, Word340, Word341, Word342, Word343, Word344, Word345, Word346, Word347, Word348, Word349, Word350, Word351;
		ulong Word352, Word353, Word354, Word355, Word356, Word357, Word358, Word359, Word360, Word361, Word362, Word363, Word364, Word365, Word366, Word367;
		ulong Word368, Word369, Word370, Word371, Word372, Word373, Word374, Word375, Word376, Word377, Word378, Word379, Word380, Word381, Word382, Word383;
		ulong Word384, Word385, Word386, Word387, Word388, Word389, Word390, Word391, Word392, Word393, Word394, Word395, Word396, Word397, Word398, Word399;
		ulong Word400, Word401, Word402, Word403, Word404, Word405, Word406, Word407, Word408, Word409, Word410, Word411, Word412, Word413, Word414, Word415;
		ulong Word416, Word417, Word418, Word419, Word420, Word421, Word422, Word423, Word424, Word425, Word426, Word427, Word428, Word429, Word430, Word431;
		ulong Word432, Word433, Word434, Word435, Word436, Word437, Word438, Word439, Word440, Word441, Word442, Word443, Word444, Word445, Word446, Word447;
		ulong Word448, Word449, Word450, Word451, Word452, Word453, Word454, Word455, Word456, Word457, Word458, Word459, Word460, Word461, Word462, Word463;
		ulong Word464, Word465, Word466, Word467, Word468, Word469, Word470, Word471, Word472, Word473, Word474, Word475, Word476, Word477, Word478, Word479;
		ulong Word480, Word481, Word482, Word483, Word484, Word485, Word486, Word487, Word488, Word489, Word490, Word491, Word492, Word493, Word494, Word495;
		ulong Word496, Word497, Word498, Word499, Word500, Word501, Word502, Word503, Word504, Word505, Word506, Word507, Word508, Word509, Word510, Word511;
		ulong Word512, Word513, Word514, Word515, Word516, Word517, Word518, Word519, Word520, Word521, Word522, Word523, Word524, Word525, Word526, Word527;
		ulong Word528, Word529, Word530, Word531, Word532, Word533, Word534, Word535, Word536, Word537, Word538, Word539, Word540, Word541, Word542, Word543;
		ulong Word544, Word545, Word546, Word547, Word548, Word549, Word550, Word551, Word552, Word553, Word554, Word555, Word556, Word557, Word558, Word559;
		ulong Word560, Word561, Word562, Word563, Word564, Word565, Word566, Word567, Word568, Word569, Word570, Word571, Word572, Word573, Word574, Word575;
		ulong Word576, Word577, Word578, Word579, Word580, Word581, Word582, Word583, Word584, Word585, Word586, Word587, Word588, Word589, Word590, Word591;
		ulong Word592, Word593, Word594, Word595, Word596, Word597, Word598, Word599, Word600, Word601, Word602, Word603, Word604, Word605, Word606, Word607;
		ulong Word608, Word609, Word610, Word611, Word612, Word613, Word614, Word615, Word616, Word617, Word618, Word619, Word620, Word621, Word622, Word623;
		ulong Word624, Word625, Word626, Word627, Word628, Word629, Word630, Word631, Word632, Word633, Word634, Word635, Word636, Word637, Word638, Word639;
		ulong Word640, Word641, Word642, Word643, Word644, Word645, Word646, Word647, Word648, Word649, Word650, Word651, Word652, Word653, Word654, Word655;
		ulong Word656, Word657, Word658, Word659, Word660, Word661, Word662, Word663, Word664, Word665, Word666, Word667, Word668, Word669, Word670, Word671;
		ulong Word672, Word673, Word674, Word675, Word676, Word677, Word678, Word679, Word680, Word681, Word682, Word683, Word684, Word685, Word686, Word687;
		ulong Word688, Word689, Word690, Word691, Word692, Word693, Word694, Word695, Word696, Word697, Word698, Word699, Word700, Word701, Word702, Word703;
		ulong Word704, Word705, Word706, Word707, Word708, Word709, Word710, Word711, Word712, Word713, Word714, Word715, Word716, Word717, Word718, Word719;
		ulong Word720, Word721, Word722, Word723, Word724, Word725, Word726, Word727, Word728, Word729, Word730, Word731, Word732, Word733, Word734, Word735;
		ulong Word736, Word737, Word738, Word739, Word740, Word741, Word742, Word743, Word744, Word745, Word746, Word747, Word748, Word749, Word750, Word751;
		ulong Word752, Word753, Word754, Word755, Word756, Word757, Word758, Word759, Word760, Word761, Word762, Word763, Word764, Word765, Word766, Word767;
		ulong Word768, Word769, Word770, Word771, Word772, Word773, Word774, Word775, Word776, Word777, Word778, Word779, Word780, Word781, Word782, Word783;
		ulong Word784, Word785, Word786, Word787, Word788, Word789, Word790, Word791, Word792, Word793, Word794, Word795, Word796, Word797, Word798, Word799;
		ulong Word800, Word801, Word802, Word803, Word804, Word805, Word806, Word807, Word808, Word809, Word810, Word811, Word812, Word813, Word814, Word815;
		ulong Word816, Word817, Word818, Word819, Word820, Word821, Word822, Word823, Word824, Word825, Word826, Word827, Word828, Word829, Word830, Word831;
		ulong Word832, Word833, Word834, Word835, Word836, Word837, Word838, Word839, Word840, Word841, Word842, Word843, Word844, Word845, Word846, Word847;
		ulong Word848, Word849, Word850, Word851, Word852, Word853, Word854, Word855, Word856, Word857, Word858, Word859, Word860, Word861, Word862, Word863;
		ulong Word864, Word865, Word866, Word867, Word868, Word869, Word870, Word871, Word872, Word873, Word874, Word875, Word876, Word877, Word878, Word879;
		ulong Word880, Word881, Word882, Word883, Word884, Word885, Word886, Word887, Word888, Word889, Word890, Word891, Word892, Word893, Word894, Word895;
		ulong Word896, Word897, Word898, Word899, Word900, Word901, Word902, Word903, Word904, Word905, Word906, Word907, Word908, Word909, Word910, Word911;
		ulong Word912, Word913, Word914, Word915, Word916, Word917, Word918, Word919, Word920, Word921, Word922, Word923, Word924, Word925, Word926, Word927;
		ulong Word928, Word929, Word930, Word931, Word932, Word933, Word934, Word935, Word936, Word937, Word938, Word939, Word940, Word941, Word942, Word943;
		ulong Word944, Word945, Word946, Word947, Word948, Word949, Word950, Word951, Word952, Word953, Word954, Word955, Word956, Word957, Word958, Word959;
		ulong Word960, Word961, Word962, Word963, Word964, Word965, Word966, Word967, Word968, Word969, Word970, Word971, Word972, Word973, Word974, Word975;
		ulong Word976, Word977, Word978, Word979, Word980, Word981, Word982, Word983, Word984, Word985, Word986, Word987, Word988, Word989, Word990, Word991;
		ulong Word992, Word993, Word994, Word995, Word996, Word997, Word998, Word999, Word1000, Word1001, Word1002, Word1003, Word1004, Word1005, Word1006, Word1007;
		ulong Word1008, Word1009, Word1010, Word1011, Word1012, Word1013, Word1014, Word1015, Word1016, Word1017, Word1018, Word1019, Word1020, Word1021, Word1022, Word1023;

		/// <summary>True when aElement (0 to 65535) is in aSource.</summary>
		public static unsafe bool op_In(int aElement, CharSet aSource)
		{
			if ((uint)aElement > 65535)
				return false;
			ulong* Words = (ulong*)&aSource;
			return ((Words[aElement >> 6] >> (aElement & 63)) & 1) != 0;
		}

		public static unsafe bool operator ==(CharSet aFirst, CharSet aSecond)
		{
			ulong* A = (ulong*)&aFirst, B = (ulong*)&aSecond;
			for (int I = 0; I < 1024; I++)
				if (A[I] != B[I])
					return false;
			return true;
		}

		/// <summary>The intersection of the two sets.</summary>
		public static unsafe CharSet operator *(CharSet aFirst, CharSet aSecond)
		{
			ulong* A = (ulong*)&aFirst, B = (ulong*)&aSecond;
			for (int I = 0; I < 1024; I++)
				A[I] &= B[I];
			return aFirst;
		}
	}
}
