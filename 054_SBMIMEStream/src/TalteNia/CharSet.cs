using System;

namespace TalteNia
{
    internal partial struct CharSet
    {

		/// <summary>
		/// Adds one element to the set by OR-ing a single bit into one of 1024 storage words.
		/// Setting an element that is already present leaves the set unchanged, so repeated adds
		/// are harmless. No other bit in any word is touched. Because this is a struct, the change
		/// is made on the instance the call runs on; calling it on a copy leaves the original
		/// unchanged. An element outside 0 to 65535 throws before any word is changed.
		/// </summary>
		public void Set(int aElement)
		{
			// The bit position comes from the low six bits of the element, so it is always in the
			// range 0 to 63 and the shift never reaches or passes the width of a ulong. The
			// element is reinterpreted as uint before masking, so a negative element still gives a
			// position in that range. For example, 65 gives position 1 and a mask of 2.
			ulong mask = (ulong)(1) << ((int)((uint)(aElement) & 63));
			// The storage word is chosen by dividing the element, taken as an unsigned value, by
			// 64. With 1024 words of 64 bits each, the set covers element values 0 to 65535, which
			// is every possible char code. A negative element becomes a uint of at least
			// 2147483648, so its quotient is far above 1023 and it falls to the default branch
			// instead of wrapping to a valid word. For example, 65 / 64 = 1, so 65 is stored in
			// bit 1 of the second word, and 65535 / 64 = 1023, bit 63 of the last word.
			switch ((int)((ulong)(uint)(aElement) / (ulong)(64)))
			{
				// Word 0 holds element values 0 to 63, which include the control characters,
				// space, digits and most punctuation.
				case (int)(0):
					aq |= mask;
					break;
				// Word 1 holds element values 64 to 127, which include the ASCII letters; for
				// example 'A' (65) is bit 1 and 'a' (97) is bit 33.
				case (int)(1):
					ar |= mask;
					break;
				// From here on, each case k holds element values 64*k to 64*k+63. The mapping from
				// case number to field must stay one-to-one: if two cases OR into the same field,
				// members of different words would alias, and a field reached by no case could
				// never be set.
				case (int)(2):
					at |= mask;
					break;
				case (int)(3):
					au |= mask;
					break;
				case (int)(4):
					av |= mask;
					break;
				case (int)(5):
					aw |= mask;
					break;
				case (int)(6):
					ax |= mask;
					break;
				case (int)(7):
					ay |= mask;
					break;
				case (int)(8):
					az |= mask;
					break;
				case (int)(9):
					ba |= mask;
					break;
				case (int)(10):
					bb |= mask;
					break;
				case (int)(11):
					bc |= mask;
					break;
				case (int)(12):
					bd |= mask;
					break;
				case (int)(13):
					be |= mask;
					break;
				case (int)(14):
					bf |= mask;
					break;
				case (int)(15):
					bg |= mask;
					break;
				case (int)(16):
					bh |= mask;
					break;
				case (int)(17):
					bi |= mask;
					break;
				case (int)(18):
					bj |= mask;
					break;
				case (int)(19):
					bk |= mask;
					break;
				case (int)(20):
					bl |= mask;
					break;
				case (int)(21):
					bm |= mask;
					break;
				case (int)(22):
					bn |= mask;
					break;
				case (int)(23):
					bo |= mask;
					break;
				case (int)(24):
					bp |= mask;
					break;
				case (int)(25):
					bq |= mask;
					break;
				case (int)(26):
					br |= mask;
					break;
				case (int)(27):
					bs |= mask;
					break;
				case (int)(28):
					bt |= mask;
					break;
				case (int)(29):
					bu |= mask;
					break;
				case (int)(30):
					bv |= mask;
					break;
				case (int)(31):
					bw |= mask;
					break;
				case (int)(32):
					bx |= mask;
					break;
				case (int)(33):
					bz |= mask;
					break;
				case (int)(34):
					ca |= mask;
					break;
				case (int)(35):
					cb |= mask;
					break;
				case (int)(36):
					cc |= mask;
					break;
				case (int)(37):
					cd |= mask;
					break;
				case (int)(38):
					ce |= mask;
					break;
				case (int)(39):
					cf |= mask;
					break;
				case (int)(40):
					cg |= mask;
					break;
				case (int)(41):
					ci |= mask;
					break;
				case (int)(42):
					cj |= mask;
					break;
				case (int)(43):
					ck |= mask;
					break;
				case (int)(44):
					cl |= mask;
					break;
				case (int)(45):
					cm |= mask;
					break;
				case (int)(46):
					cn |= mask;
					break;
				case (int)(47):
					co |= mask;
					break;
				case (int)(48):
					cp |= mask;
					break;
				case (int)(49):
					cq |= mask;
					break;
				case (int)(50):
					cr |= mask;
					break;
				case (int)(51):
					cs |= mask;
					break;
				case (int)(52):
					ct |= mask;
					break;
				case (int)(53):
					cu |= mask;
					break;
				case (int)(54):
					cv |= mask;
					break;
				case (int)(55):
					cw |= mask;
					break;
				case (int)(56):
					cx |= mask;
					break;
				case (int)(57):
					cy |= mask;
					break;
				case (int)(58):
					cz |= mask;
					break;
				case (int)(59):
					da |= mask;
					break;
				case (int)(60):
					db |= mask;
					break;
				case (int)(61):
					dc |= mask;
					break;
				case (int)(62):
					dd |= mask;
					break;
				case (int)(63):
					de |= mask;
					break;
				// Case 64 starts the range from 4096 upward. Every case still follows the same
				// rule, with element values 64*k to 64*k+63.
				case (int)(64):
					df |= mask;
					break;
				case (int)(65):
					dg |= mask;
					break;
				case (int)(66):
					dh |= mask;
					break;
				case (int)(67):
					di |= mask;
					break;
				case (int)(68):
					dj |= mask;
					break;
				case (int)(69):
					dk |= mask;
					break;
				case (int)(70):
					dl |= mask;
					break;
				case (int)(71):
					dm |= mask;
					break;
				case (int)(72):
					dn |= mask;
					break;
				case (int)(73):
					dp |= mask;
					break;
				case (int)(74):
					dq |= mask;
					break;
				case (int)(75):
					dr |= mask;
					break;
				case (int)(76):
					ds |= mask;
					break;
				case (int)(77):
					dt |= mask;
					break;
				case (int)(78):
					du |= mask;
					break;
				case (int)(79):
					dv |= mask;
					break;
				case (int)(80):
					dw |= mask;
					break;
				case (int)(81):
					dx |= mask;
					break;
				case (int)(82):
					dy |= mask;
					break;
				case (int)(83):
					dz |= mask;
					break;
				case (int)(84):
					ea |= mask;
					break;
				case (int)(85):
					eb |= mask;
					break;
				case (int)(86):
					ec |= mask;
					break;
				case (int)(87):
					ed |= mask;
					break;
				case (int)(88):
					ee |= mask;
					break;
				case (int)(89):
					ef |= mask;
					break;
				case (int)(90):
					eg |= mask;
					break;
				case (int)(91):
					eh |= mask;
					break;
				case (int)(92):
					ei |= mask;
					break;
				case (int)(93):
					ej |= mask;
					break;
				case (int)(94):
					ek |= mask;
					break;
				case (int)(95):
					el |= mask;
					break;
				case (int)(96):
					em |= mask;
					break;
				case (int)(97):
					en |= mask;
					break;
				case (int)(98):
					eo |= mask;
					break;
				case (int)(99):
					ep |= mask;
					break;
				case (int)(100):
					eq |= mask;
					break;
				case (int)(101):
					er |= mask;
					break;
				case (int)(102):
					es |= mask;
					break;
				case (int)(103):
					et |= mask;
					break;
				case (int)(104):
					eu |= mask;
					break;
				case (int)(105):
					ev |= mask;
					break;
				case (int)(106):
					ew |= mask;
					break;
				case (int)(107):
					ex |= mask;
					break;
				case (int)(108):
					ey |= mask;
					break;
				case (int)(109):
					ez |= mask;
					break;
				case (int)(110):
					fa |= mask;
					break;
				case (int)(111):
					fb |= mask;
					break;
				case (int)(112):
					fc |= mask;
					break;
				case (int)(113):
					fd |= mask;
					break;
				case (int)(114):
					fe |= mask;
					break;
				case (int)(115):
					ff |= mask;
					break;
				case (int)(116):
					fg |= mask;
					break;
				case (int)(117):
					fh |= mask;
					break;
				case (int)(118):
					fi |= mask;
					break;
				case (int)(119):
					fj |= mask;
					break;
				case (int)(120):
					fk |= mask;
					break;
				case (int)(121):
					fl |= mask;
					break;
				case (int)(122):
					fm |= mask;
					break;
				case (int)(123):
					fn |= mask;
					break;
				case (int)(124):
					fo |= mask;
					break;
				case (int)(125):
					fp |= mask;
					break;
				case (int)(126):
					fq |= mask;
					break;
				case (int)(127):
					fr |= mask;
					break;
				case (int)(128):
					fs |= mask;
					break;
				case (int)(129):
					ft |= mask;
					break;
				case (int)(130):
					fu |= mask;
					break;
				case (int)(131):
					fv |= mask;
					break;
				case (int)(132):
					fw |= mask;
					break;
				case (int)(133):
					fx |= mask;
					break;
				case (int)(134):
					fy |= mask;
					break;
				case (int)(135):
					fz |= mask;
					break;
				case (int)(136):
					ga |= mask;
					break;
				case (int)(137):
					gb |= mask;
					break;
				case (int)(138):
					gc |= mask;
					break;
				case (int)(139):
					gd |= mask;
					break;
				case (int)(140):
					ge |= mask;
					break;
				case (int)(141):
					gf |= mask;
					break;
				case (int)(142):
					gg |= mask;
					break;
				case (int)(143):
					gh |= mask;
					break;
				case (int)(144):
					gi |= mask;
					break;
				case (int)(145):
					gj |= mask;
					break;
				case (int)(146):
					gk |= mask;
					break;
				case (int)(147):
					gl |= mask;
					break;
				case (int)(148):
					gm |= mask;
					break;
				case (int)(149):
					gn |= mask;
					break;
				case (int)(150):
					go |= mask;
					break;
				case (int)(151):
					gp |= mask;
					break;
				case (int)(152):
					gq |= mask;
					break;
				case (int)(153):
					gr |= mask;
					break;
				case (int)(154):
					gs |= mask;
					break;
				case (int)(155):
					gt |= mask;
					break;
				case (int)(156):
					gu |= mask;
					break;
				case (int)(157):
					gv |= mask;
					break;
				case (int)(158):
					gw |= mask;
					break;
				case (int)(159):
					gx |= mask;
					break;
				case (int)(160):
					gy |= mask;
					break;
				case (int)(161):
					gz |= mask;
					break;
				case (int)(162):
					ha |= mask;
					break;
				case (int)(163):
					hb |= mask;
					break;
				case (int)(164):
					hd |= mask;
					break;
				case (int)(165):
					he |= mask;
					break;
				case (int)(166):
					hf |= mask;
					break;
				case (int)(167):
					hg |= mask;
					break;
				case (int)(168):
					hh |= mask;
					break;
				case (int)(169):
					hi |= mask;
					break;
				case (int)(170):
					hj |= mask;
					break;
				case (int)(171):
					hk |= mask;
					break;
				case (int)(172):
					hl |= mask;
					break;
				case (int)(173):
					hm |= mask;
					break;
				case (int)(174):
					hn |= mask;
					break;
				case (int)(175):
					ho |= mask;
					break;
				case (int)(176):
					hp |= mask;
					break;
				case (int)(177):
					hq |= mask;
					break;
				case (int)(178):
					hr |= mask;
					break;
				case (int)(179):
					hs |= mask;
					break;
				case (int)(180):
					ht |= mask;
					break;
				case (int)(181):
					hu |= mask;
					break;
				case (int)(182):
					hv |= mask;
					break;
				case (int)(183):
					hw |= mask;
					break;
				case (int)(184):
					hx |= mask;
					break;
				case (int)(185):
					hy |= mask;
					break;
				case (int)(186):
					hz |= mask;
					break;
				case (int)(187):
					ia |= mask;
					break;
				case (int)(188):
					ib |= mask;
					break;
				case (int)(189):
					ic |= mask;
					break;
				case (int)(190):
					id |= mask;
					break;
				case (int)(191):
					ie |= mask;
					break;
				case (int)(192):
					ig |= mask;
					break;
				case (int)(193):
					ih |= mask;
					break;
				case (int)(194):
					ii |= mask;
					break;
				case (int)(195):
					ij |= mask;
					break;
				case (int)(196):
					ik |= mask;
					break;
				case (int)(197):
					il |= mask;
					break;
				case (int)(198):
					im |= mask;
					break;
				case (int)(199):
					io |= mask;
					break;
				case (int)(200):
					ip |= mask;
					break;
				case (int)(201):
					iq |= mask;
					break;
				case (int)(202):
					ir |= mask;
					break;
				case (int)(203):
					it |= mask;
					break;
				case (int)(204):
					iu |= mask;
					break;
				case (int)(205):
					iv |= mask;
					break;
				case (int)(206):
					iw |= mask;
					break;
				case (int)(207):
					ix |= mask;
					break;
				case (int)(208):
					iy |= mask;
					break;
				case (int)(209):
					iz |= mask;
					break;
				case (int)(210):
					ja |= mask;
					break;
				case (int)(211):
					jb |= mask;
					break;
				case (int)(212):
					jc |= mask;
					break;
				case (int)(213):
					jd |= mask;
					break;
				case (int)(214):
					je |= mask;
					break;
				case (int)(215):
					jf |= mask;
					break;
				case (int)(216):
					jg |= mask;
					break;
				case (int)(217):
					jh |= mask;
					break;
				case (int)(218):
					ji |= mask;
					break;
				case (int)(219):
					jj |= mask;
					break;
				case (int)(220):
					jk |= mask;
					break;
				case (int)(221):
					jl |= mask;
					break;
				case (int)(222):
					jm |= mask;
					break;
				case (int)(223):
					jn |= mask;
					break;
				case (int)(224):
					jo |= mask;
					break;
				case (int)(225):
					jp |= mask;
					break;
				case (int)(226):
					jq |= mask;
					break;
				case (int)(227):
					jr |= mask;
					break;
				case (int)(228):
					js |= mask;
					break;
				case (int)(229):
					jt |= mask;
					break;
				case (int)(230):
					ju |= mask;
					break;
				case (int)(231):
					jv |= mask;
					break;
				case (int)(232):
					jw |= mask;
					break;
				case (int)(233):
					jx |= mask;
					break;
				case (int)(234):
					jy |= mask;
					break;
				case (int)(235):
					jz |= mask;
					break;
				case (int)(236):
					ka |= mask;
					break;
				case (int)(237):
					kb |= mask;
					break;
				case (int)(238):
					kc |= mask;
					break;
				case (int)(239):
					kd |= mask;
					break;
				case (int)(240):
					ke |= mask;
					break;
				case (int)(241):
					kf |= mask;
					break;
				case (int)(242):
					kg |= mask;
					break;
				case (int)(243):
					kh |= mask;
					break;
				case (int)(244):
					ki |= mask;
					break;
				case (int)(245):
					kj |= mask;
					break;
				case (int)(246):
					kk |= mask;
					break;
				case (int)(247):
					kl |= mask;
					break;
				case (int)(248):
					km |= mask;
					break;
				case (int)(249):
					kn |= mask;
					break;
				case (int)(250):
					ko |= mask;
					break;
				case (int)(251):
					kp |= mask;
					break;
				case (int)(252):
					kq |= mask;
					break;
				case (int)(253):
					kr |= mask;
					break;
				case (int)(254):
					ks |= mask;
					break;
				case (int)(255):
					kt |= mask;
					break;
				case (int)(256):
					ku |= mask;
					break;
				case (int)(257):
					kv |= mask;
					break;
				case (int)(258):
					kw |= mask;
					break;
				case (int)(259):
					kx |= mask;
					break;
				case (int)(260):
					ky |= mask;
					break;
				case (int)(261):
					kz |= mask;
					break;
				case (int)(262):
					la |= mask;
					break;
				case (int)(263):
					lb |= mask;
					break;
				case (int)(264):
					lc |= mask;
					break;
				case (int)(265):
					ld |= mask;
					break;
				case (int)(266):
					le |= mask;
					break;
				case (int)(267):
					lf |= mask;
					break;
				case (int)(268):
					lg |= mask;
					break;
				case (int)(269):
					lh |= mask;
					break;
				case (int)(270):
					li |= mask;
					break;
				case (int)(271):
					lj |= mask;
					break;
				case (int)(272):
					lk |= mask;
					break;
				case (int)(273):
					ll |= mask;
					break;
				case (int)(274):
					lm |= mask;
					break;
				case (int)(275):
					ln |= mask;
					break;
				case (int)(276):
					lo |= mask;
					break;
				case (int)(277):
					lp |= mask;
					break;
				case (int)(278):
					lq |= mask;
					break;
				case (int)(279):
					lr |= mask;
					break;
				case (int)(280):
					ls |= mask;
					break;
				case (int)(281):
					lt |= mask;
					break;
				case (int)(282):
					lu |= mask;
					break;
				case (int)(283):
					lv |= mask;
					break;
				case (int)(284):
					lw |= mask;
					break;
				case (int)(285):
					lx |= mask;
					break;
				case (int)(286):
					ly |= mask;
					break;
				case (int)(287):
					lz |= mask;
					break;
				case (int)(288):
					ma |= mask;
					break;
				case (int)(289):
					mb |= mask;
					break;
				case (int)(290):
					mc |= mask;
					break;
				case (int)(291):
					md |= mask;
					break;
				case (int)(292):
					me |= mask;
					break;
				case (int)(293):
					mf |= mask;
					break;
				case (int)(294):
					mg |= mask;
					break;
				case (int)(295):
					mh |= mask;
					break;
				case (int)(296):
					mi |= mask;
					break;
				case (int)(297):
					mj |= mask;
					break;
				case (int)(298):
					mk |= mask;
					break;
				case (int)(299):
					ml |= mask;
					break;
				case (int)(300):
					mm |= mask;
					break;
				case (int)(301):
					mn |= mask;
					break;
				case (int)(302):
					mo |= mask;
					break;
				case (int)(303):
					mq |= mask;
					break;
				case (int)(304):
					mr |= mask;
					break;
				case (int)(305):
					ms |= mask;
					break;
				case (int)(306):
					mt |= mask;
					break;
				case (int)(307):
					mu |= mask;
					break;
				case (int)(308):
					mv |= mask;
					break;
				case (int)(309):
					mw |= mask;
					break;
				case (int)(310):
					mx |= mask;
					break;
				case (int)(311):
					my |= mask;
					break;
				case (int)(312):
					mz |= mask;
					break;
				case (int)(313):
					na |= mask;
					break;
				case (int)(314):
					nb |= mask;
					break;
				case (int)(315):
					nc |= mask;
					break;
				case (int)(316):
					nd |= mask;
					break;
				case (int)(317):
					ne |= mask;
					break;
				case (int)(318):
					nf |= mask;
					break;
				case (int)(319):
					ng |= mask;
					break;
				case (int)(320):
					nh |= mask;
					break;
				case (int)(321):
					ni |= mask;
					break;
				case (int)(322):
					nj |= mask;
					break;
				case (int)(323):
					nk |= mask;
					break;
				case (int)(324):
					nl |= mask;
					break;
				case (int)(325):
					nm |= mask;
					break;
				case (int)(326):
					nn |= mask;
					break;
				case (int)(327):
					no |= mask;
					break;
				case (int)(328):
					np |= mask;
					break;
				case (int)(329):
					nq |= mask;
					break;
				case (int)(330):
					nr |= mask;
					break;
				case (int)(331):
					ns |= mask;
					break;
				case (int)(332):
					nt |= mask;
					break;
				case (int)(333):
					nu |= mask;
					break;
				case (int)(334):
					nv |= mask;
					break;
				case (int)(335):
					nw |= mask;
					break;
				case (int)(336):
					nx |= mask;
					break;
				case (int)(337):
					ny |= mask;
					break;
				case (int)(338):
					nz |= mask;
					break;
				case (int)(339):
					oa |= mask;
					break;
				case (int)(340):
					ob |= mask;
					break;
				case (int)(341):
					oc |= mask;
					break;
				case (int)(342):
					od |= mask;
					break;
				case (int)(343):
					oe |= mask;
					break;
				case (int)(344):
					of |= mask;
					break;
				case (int)(345):
					og |= mask;
					break;
				case (int)(346):
					oh |= mask;
					break;
				case (int)(347):
					oi |= mask;
					break;
				case (int)(348):
					oj |= mask;
					break;
				case (int)(349):
					ok |= mask;
					break;
				case (int)(350):
					ol |= mask;
					break;
				case (int)(351):
					om |= mask;
					break;
				case (int)(352):
					oo |= mask;
					break;
				case (int)(353):
					op |= mask;
					break;
				case (int)(354):
					oq |= mask;
					break;
				case (int)(355):
					os |= mask;
					break;
				case (int)(356):
					ot |= mask;
					break;
				case (int)(357):
					ou |= mask;
					break;
				case (int)(358):
					ov |= mask;
					break;
				case (int)(359):
					ow |= mask;
					break;
				case (int)(360):
					ox |= mask;
					break;
				case (int)(361):
					oy |= mask;
					break;
				case (int)(362):
					oz |= mask;
					break;
				case (int)(363):
					pa |= mask;
					break;
				case (int)(364):
					pb |= mask;
					break;
				case (int)(365):
					pc |= mask;
					break;
				case (int)(366):
					pd |= mask;
					break;
				case (int)(367):
					pe |= mask;
					break;
				case (int)(368):
					pf |= mask;
					break;
				case (int)(369):
					pg |= mask;
					break;
				case (int)(370):
					ph |= mask;
					break;
				case (int)(371):
					pi |= mask;
					break;
				case (int)(372):
					pj |= mask;
					break;
				case (int)(373):
					pk |= mask;
					break;
				case (int)(374):
					pl |= mask;
					break;
				case (int)(375):
					pm |= mask;
					break;
				case (int)(376):
					pn |= mask;
					break;
				case (int)(377):
					po |= mask;
					break;
				case (int)(378):
					pp |= mask;
					break;
				case (int)(379):
					pq |= mask;
					break;
				case (int)(380):
					pr |= mask;
					break;
				case (int)(381):
					ps |= mask;
					break;
				case (int)(382):
					pt |= mask;
					break;
				case (int)(383):
					pu |= mask;
					break;
				case (int)(384):
					pv |= mask;
					break;
				case (int)(385):
					pw |= mask;
					break;
				case (int)(386):
					px |= mask;
					break;
				case (int)(387):
					py |= mask;
					break;
				case (int)(388):
					pz |= mask;
					break;
				case (int)(389):
					qa |= mask;
					break;
				case (int)(390):
					qb |= mask;
					break;
				case (int)(391):
					qc |= mask;
					break;
				case (int)(392):
					qd |= mask;
					break;
				case (int)(393):
					qe |= mask;
					break;
				case (int)(394):
					qf |= mask;
					break;
				case (int)(395):
					qg |= mask;
					break;
				case (int)(396):
					qh |= mask;
					break;
				case (int)(397):
					qi |= mask;
					break;
				case (int)(398):
					qj |= mask;
					break;
				case (int)(399):
					qk |= mask;
					break;
				case (int)(400):
					ql |= mask;
					break;
				case (int)(401):
					qm |= mask;
					break;
				case (int)(402):
					qn |= mask;
					break;
				case (int)(403):
					qo |= mask;
					break;
				case (int)(404):
					qp |= mask;
					break;
				case (int)(405):
					qq |= mask;
					break;
				case (int)(406):
					qr |= mask;
					break;
				case (int)(407):
					qs |= mask;
					break;
				case (int)(408):
					qt |= mask;
					break;
				case (int)(409):
					qu |= mask;
					break;
				case (int)(410):
					qv |= mask;
					break;
				case (int)(411):
					qw |= mask;
					break;
				case (int)(412):
					qx |= mask;
					break;
				case (int)(413):
					qy |= mask;
					break;
				case (int)(414):
					qz |= mask;
					break;
				case (int)(415):
					ra |= mask;
					break;
				case (int)(416):
					rb |= mask;
					break;
				case (int)(417):
					rc |= mask;
					break;
				case (int)(418):
					rd |= mask;
					break;
				case (int)(419):
					re |= mask;
					break;
				case (int)(420):
					rf |= mask;
					break;
				case (int)(421):
					rg |= mask;
					break;
				case (int)(422):
					rh |= mask;
					break;
				case (int)(423):
					ri |= mask;
					break;
				case (int)(424):
					rj |= mask;
					break;
				case (int)(425):
					rk |= mask;
					break;
				case (int)(426):
					rl |= mask;
					break;
				case (int)(427):
					rm |= mask;
					break;
				case (int)(428):
					rn |= mask;
					break;
				case (int)(429):
					ro |= mask;
					break;
				case (int)(430):
					rp |= mask;
					break;
				case (int)(431):
					rq |= mask;
					break;
				case (int)(432):
					rr |= mask;
					break;
				case (int)(433):
					rs |= mask;
					break;
				case (int)(434):
					rt |= mask;
					break;
				case (int)(435):
					ru |= mask;
					break;
				case (int)(436):
					rv |= mask;
					break;
				case (int)(437):
					rw |= mask;
					break;
				case (int)(438):
					rx |= mask;
					break;
				case (int)(439):
					ry |= mask;
					break;
				case (int)(440):
					rz |= mask;
					break;
				case (int)(441):
					sa |= mask;
					break;
				case (int)(442):
					sb |= mask;
					break;
				case (int)(443):
					sc |= mask;
					break;
				case (int)(444):
					sd |= mask;
					break;
				case (int)(445):
					se |= mask;
					break;
				case (int)(446):
					sf |= mask;
					break;
				case (int)(447):
					sg |= mask;
					break;
				case (int)(448):
					sh |= mask;
					break;
				case (int)(449):
					si |= mask;
					break;
				case (int)(450):
					sj |= mask;
					break;
				case (int)(451):
					sk |= mask;
					break;
				case (int)(452):
					sl |= mask;
					break;
				case (int)(453):
					sm |= mask;
					break;
				case (int)(454):
					sn |= mask;
					break;
				case (int)(455):
					so |= mask;
					break;
				case (int)(456):
					sp |= mask;
					break;
				case (int)(457):
					sq |= mask;
					break;
				case (int)(458):
					sr |= mask;
					break;
				case (int)(459):
					ss |= mask;
					break;
				case (int)(460):
					st |= mask;
					break;
				case (int)(461):
					su |= mask;
					break;
				case (int)(462):
					sv |= mask;
					break;
				case (int)(463):
					sw |= mask;
					break;
				case (int)(464):
					sx |= mask;
					break;
				case (int)(465):
					sy |= mask;
					break;
				case (int)(466):
					sz |= mask;
					break;
				case (int)(467):
					ta |= mask;
					break;
				case (int)(468):
					tb |= mask;
					break;
				case (int)(469):
					tc |= mask;
					break;
				case (int)(470):
					td |= mask;
					break;
				case (int)(471):
					te |= mask;
					break;
				case (int)(472):
					tf |= mask;
					break;
				case (int)(473):
					tg |= mask;
					break;
				case (int)(474):
					th |= mask;
					break;
				case (int)(475):
					ti |= mask;
					break;
				case (int)(476):
					tj |= mask;
					break;
				case (int)(477):
					tk |= mask;
					break;
				case (int)(478):
					tl |= mask;
					break;
				case (int)(479):
					tm |= mask;
					break;
				case (int)(480):
					tn |= mask;
					break;
				case (int)(481):
					to |= mask;
					break;
				case (int)(482):
					tp |= mask;
					break;
				case (int)(483):
					tq |= mask;
					break;
				case (int)(484):
					tr |= mask;
					break;
				case (int)(485):
					ts |= mask;
					break;
				case (int)(486):
					tt |= mask;
					break;
				case (int)(487):
					tu |= mask;
					break;
				case (int)(488):
					tv |= mask;
					break;
				case (int)(489):
					tw |= mask;
					break;
				case (int)(490):
					tx |= mask;
					break;
				case (int)(491):
					ty |= mask;
					break;
				case (int)(492):
					tz |= mask;
					break;
				case (int)(493):
					ua |= mask;
					break;
				case (int)(494):
					ub |= mask;
					break;
				case (int)(495):
					uc |= mask;
					break;
				case (int)(496):
					ud |= mask;
					break;
				case (int)(497):
					ue |= mask;
					break;
				case (int)(498):
					uf |= mask;
					break;
				case (int)(499):
					ug |= mask;
					break;
				case (int)(500):
					uh |= mask;
					break;
				case (int)(501):
					ui |= mask;
					break;
				case (int)(502):
					uj |= mask;
					break;
				case (int)(503):
					uk |= mask;
					break;
				case (int)(504):
					ul |= mask;
					break;
				case (int)(505):
					um |= mask;
					break;
				case (int)(506):
					un |= mask;
					break;
				case (int)(507):
					uo |= mask;
					break;
				case (int)(508):
					up |= mask;
					break;
				case (int)(509):
					uq |= mask;
					break;
				case (int)(510):
					ur |= mask;
					break;
				case (int)(511):
					us |= mask;
					break;
				case (int)(512):
					ut |= mask;
					break;
				case (int)(513):
					uu |= mask;
					break;
				case (int)(514):
					uv |= mask;
					break;
				case (int)(515):
					uw |= mask;
					break;
				case (int)(516):
					ux |= mask;
					break;
				case (int)(517):
					uy |= mask;
					break;
				case (int)(518):
					uz |= mask;
					break;
				case (int)(519):
					va |= mask;
					break;
				case (int)(520):
					vb |= mask;
					break;
				case (int)(521):
					vc |= mask;
					break;
				case (int)(522):
					vd |= mask;
					break;
				case (int)(523):
					ve |= mask;
					break;
				case (int)(524):
					vf |= mask;
					break;
				case (int)(525):
					vg |= mask;
					break;
				case (int)(526):
					vh |= mask;
					break;
				case (int)(527):
					vi |= mask;
					break;
				case (int)(528):
					vj |= mask;
					break;
				case (int)(529):
					vk |= mask;
					break;
				case (int)(530):
					vl |= mask;
					break;
				case (int)(531):
					vm |= mask;
					break;
				case (int)(532):
					vn |= mask;
					break;
				case (int)(533):
					vo |= mask;
					break;
				case (int)(534):
					vp |= mask;
					break;
				case (int)(535):
					vq |= mask;
					break;
				case (int)(536):
					vr |= mask;
					break;
				case (int)(537):
					vs |= mask;
					break;
				case (int)(538):
					vt |= mask;
					break;
				case (int)(539):
					vu |= mask;
					break;
				case (int)(540):
					vv |= mask;
					break;
				case (int)(541):
					vw |= mask;
					break;
				case (int)(542):
					vx |= mask;
					break;
				case (int)(543):
					vy |= mask;
					break;
				case (int)(544):
					vz |= mask;
					break;
				case (int)(545):
					wa |= mask;
					break;
				case (int)(546):
					wb |= mask;
					break;
				case (int)(547):
					wc |= mask;
					break;
				case (int)(548):
					wd |= mask;
					break;
				case (int)(549):
					we |= mask;
					break;
				case (int)(550):
					wf |= mask;
					break;
				case (int)(551):
					wg |= mask;
					break;
				case (int)(552):
					wh |= mask;
					break;
				case (int)(553):
					wi |= mask;
					break;
				case (int)(554):
					wj |= mask;
					break;
				case (int)(555):
					wk |= mask;
					break;
				case (int)(556):
					wl |= mask;
					break;
				case (int)(557):
					wm |= mask;
					break;
				case (int)(558):
					wn |= mask;
					break;
				case (int)(559):
					wo |= mask;
					break;
				case (int)(560):
					wp |= mask;
					break;
				case (int)(561):
					wq |= mask;
					break;
				case (int)(562):
					wr |= mask;
					break;
				case (int)(563):
					ws |= mask;
					break;
				case (int)(564):
					wt |= mask;
					break;
				case (int)(565):
					wu |= mask;
					break;
				case (int)(566):
					wv |= mask;
					break;
				case (int)(567):
					ww |= mask;
					break;
				case (int)(568):
					wx |= mask;
					break;
				case (int)(569):
					wy |= mask;
					break;
				case (int)(570):
					wz |= mask;
					break;
				case (int)(571):
					xa |= mask;
					break;
				case (int)(572):
					xb |= mask;
					break;
				case (int)(573):
					xc |= mask;
					break;
				case (int)(574):
					xd |= mask;
					break;
				case (int)(575):
					xe |= mask;
					break;
				case (int)(576):
					xf |= mask;
					break;
				case (int)(577):
					xg |= mask;
					break;
				case (int)(578):
					xh |= mask;
					break;
				case (int)(579):
					xi |= mask;
					break;
				case (int)(580):
					xj |= mask;
					break;
				case (int)(581):
					xk |= mask;
					break;
				case (int)(582):
					xl |= mask;
					break;
				case (int)(583):
					xm |= mask;
					break;
				case (int)(584):
					xn |= mask;
					break;
				case (int)(585):
					xo |= mask;
					break;
				case (int)(586):
					xp |= mask;
					break;
				case (int)(587):
					xq |= mask;
					break;
				case (int)(588):
					xr |= mask;
					break;
				case (int)(589):
					xs |= mask;
					break;
				case (int)(590):
					xt |= mask;
					break;
				case (int)(591):
					xu |= mask;
					break;
				case (int)(592):
					xv |= mask;
					break;
				case (int)(593):
					xw |= mask;
					break;
				case (int)(594):
					xx |= mask;
					break;
				case (int)(595):
					xy |= mask;
					break;
				case (int)(596):
					xz |= mask;
					break;
				case (int)(597):
					ya |= mask;
					break;
				case (int)(598):
					yb |= mask;
					break;
				case (int)(599):
					yc |= mask;
					break;
				case (int)(600):
					yd |= mask;
					break;
				case (int)(601):
					ye |= mask;
					break;
				case (int)(602):
					yf |= mask;
					break;
				case (int)(603):
					yg |= mask;
					break;
				case (int)(604):
					yh |= mask;
					break;
				case (int)(605):
					yi |= mask;
					break;
				case (int)(606):
					yj |= mask;
					break;
				case (int)(607):
					yk |= mask;
					break;
				case (int)(608):
					yl |= mask;
					break;
				case (int)(609):
					ym |= mask;
					break;
				case (int)(610):
					yn |= mask;
					break;
				case (int)(611):
					yo |= mask;
					break;
				case (int)(612):
					yp |= mask;
					break;
				case (int)(613):
					yq |= mask;
					break;
				case (int)(614):
					yr |= mask;
					break;
				case (int)(615):
					ys |= mask;
					break;
				case (int)(616):
					yt |= mask;
					break;
				case (int)(617):
					yu |= mask;
					break;
				case (int)(618):
					yv |= mask;
					break;
				case (int)(619):
					yw |= mask;
					break;
				case (int)(620):
					yx |= mask;
					break;
				case (int)(621):
					yy |= mask;
					break;
				case (int)(622):
					yz |= mask;
					break;
				case (int)(623):
					za |= mask;
					break;
				case (int)(624):
					zb |= mask;
					break;
				case (int)(625):
					zc |= mask;
					break;
				case (int)(626):
					zd |= mask;
					break;
				case (int)(627):
					ze |= mask;
					break;
				case (int)(628):
					zf |= mask;
					break;
				case (int)(629):
					zg |= mask;
					break;
				case (int)(630):
					zh |= mask;
					break;
				case (int)(631):
					zi |= mask;
					break;
				case (int)(632):
					zj |= mask;
					break;
				case (int)(633):
					zk |= mask;
					break;
				case (int)(634):
					zl |= mask;
					break;
				case (int)(635):
					zm |= mask;
					break;
				case (int)(636):
					zn |= mask;
					break;
				case (int)(637):
					zo |= mask;
					break;
				case (int)(638):
					zp |= mask;
					break;
				case (int)(639):
					zq |= mask;
					break;
				case (int)(640):
					zr |= mask;
					break;
				case (int)(641):
					zs |= mask;
					break;
				case (int)(642):
					zt |= mask;
					break;
				case (int)(643):
					zu |= mask;
					break;
				case (int)(644):
					zv |= mask;
					break;
				case (int)(645):
					zw |= mask;
					break;
				case (int)(646):
					zx |= mask;
					break;
				case (int)(647):
					zy |= mask;
					break;
				case (int)(648):
					zz |= mask;
					break;
				case (int)(649):
					aaa |= mask;
					break;
				case (int)(650):
					aab |= mask;
					break;
				case (int)(651):
					aac |= mask;
					break;
				case (int)(652):
					aad |= mask;
					break;
				case (int)(653):
					aae |= mask;
					break;
				case (int)(654):
					aaf |= mask;
					break;
				case (int)(655):
					aag |= mask;
					break;
				case (int)(656):
					aah |= mask;
					break;
				case (int)(657):
					aai |= mask;
					break;
				case (int)(658):
					aaj |= mask;
					break;
				case (int)(659):
					aak |= mask;
					break;
				case (int)(660):
					aal |= mask;
					break;
				case (int)(661):
					aam |= mask;
					break;
				case (int)(662):
					aan |= mask;
					break;
				case (int)(663):
					aao |= mask;
					break;
				case (int)(664):
					aap |= mask;
					break;
				case (int)(665):
					aaq |= mask;
					break;
				case (int)(666):
					aar |= mask;
					break;
				case (int)(667):
					aas |= mask;
					break;
				case (int)(668):
					aat |= mask;
					break;
				case (int)(669):
					aau |= mask;
					break;
				case (int)(670):
					aav |= mask;
					break;
				case (int)(671):
					aaw |= mask;
					break;
				case (int)(672):
					aax |= mask;
					break;
				case (int)(673):
					aay |= mask;
					break;
				case (int)(674):
					aaz |= mask;
					break;
				case (int)(675):
					aba |= mask;
					break;
				case (int)(676):
					abb |= mask;
					break;
				case (int)(677):
					abc |= mask;
					break;
				case (int)(678):
					abd |= mask;
					break;
				case (int)(679):
					abe |= mask;
					break;
				case (int)(680):
					abf |= mask;
					break;
				case (int)(681):
					abg |= mask;
					break;
				case (int)(682):
					abh |= mask;
					break;
				case (int)(683):
					abi |= mask;
					break;
				case (int)(684):
					abj |= mask;
					break;
				case (int)(685):
					abk |= mask;
					break;
				case (int)(686):
					abl |= mask;
					break;
				case (int)(687):
					abm |= mask;
					break;
				case (int)(688):
					abn |= mask;
					break;
				case (int)(689):
					abo |= mask;
					break;
				case (int)(690):
					abp |= mask;
					break;
				case (int)(691):
					abq |= mask;
					break;
				case (int)(692):
					abr |= mask;
					break;
				case (int)(693):
					pelsania |= mask;
					break;
				case (int)(694):
					abt |= mask;
					break;
				case (int)(695):
					abu |= mask;
					break;
				case (int)(696):
					abv |= mask;
					break;
				case (int)(697):
					abw |= mask;
					break;
				case (int)(698):
					abx |= mask;
					break;
				case (int)(699):
					aby |= mask;
					break;
				case (int)(700):
					abz |= mask;
					break;
				case (int)(701):
					aca |= mask;
					break;
				case (int)(702):
					acb |= mask;
					break;
				case (int)(703):
					acc |= mask;
					break;
				case (int)(704):
					acd |= mask;
					break;
				case (int)(705):
					ace |= mask;
					break;
				case (int)(706):
					acf |= mask;
					break;
				case (int)(707):
					acg |= mask;
					break;
				case (int)(708):
					ach |= mask;
					break;
				case (int)(709):
					aci |= mask;
					break;
				case (int)(710):
					acj |= mask;
					break;
				case (int)(711):
					ack |= mask;
					break;
				case (int)(712):
					acl |= mask;
					break;
				case (int)(713):
					acm |= mask;
					break;
				case (int)(714):
					acn |= mask;
					break;
				case (int)(715):
					aco |= mask;
					break;
				case (int)(716):
					acp |= mask;
					break;
				case (int)(717):
					acq |= mask;
					break;
				case (int)(718):
					acr |= mask;
					break;
				case (int)(719):
					acs |= mask;
					break;
				case (int)(720):
					act |= mask;
					break;
				case (int)(721):
					acu |= mask;
					break;
				case (int)(722):
					acv |= mask;
					break;
				case (int)(723):
					acw |= mask;
					break;
				case (int)(724):
					acx |= mask;
					break;
				case (int)(725):
					acy |= mask;
					break;
				case (int)(726):
					acz |= mask;
					break;
				case (int)(727):
					ada |= mask;
					break;
				case (int)(728):
					adb |= mask;
					break;
				case (int)(729):
					adc |= mask;
					break;
				case (int)(730):
					ade |= mask;
					break;
				case (int)(731):
					adf |= mask;
					break;
				case (int)(732):
					adg |= mask;
					break;
				case (int)(733):
					adh |= mask;
					break;
				case (int)(734):
					adi |= mask;
					break;
				case (int)(735):
					adj |= mask;
					break;
				case (int)(736):
					adk |= mask;
					break;
				case (int)(737):
					adl |= mask;
					break;
				case (int)(738):
					adm |= mask;
					break;
				case (int)(739):
					adn |= mask;
					break;
				case (int)(740):
					ado |= mask;
					break;
				case (int)(741):
					adp |= mask;
					break;
				case (int)(742):
					adq |= mask;
					break;
				case (int)(743):
					adr |= mask;
					break;
				case (int)(744):
					ads |= mask;
					break;
				case (int)(745):
					adt |= mask;
					break;
				case (int)(746):
					adu |= mask;
					break;
				case (int)(747):
					adv |= mask;
					break;
				case (int)(748):
					adw |= mask;
					break;
				case (int)(749):
					adx |= mask;
					break;
				case (int)(750):
					ady |= mask;
					break;
				case (int)(751):
					adz |= mask;
					break;
				case (int)(752):
					aea |= mask;
					break;
				case (int)(753):
					aeb |= mask;
					break;
				case (int)(754):
					aec |= mask;
					break;
				case (int)(755):
					aed |= mask;
					break;
				case (int)(756):
					aee |= mask;
					break;
				case (int)(757):
					aef |= mask;
					break;
				case (int)(758):
					aeg |= mask;
					break;
				case (int)(759):
					aeh |= mask;
					break;
				case (int)(760):
					aei |= mask;
					break;
				case (int)(761):
					aej |= mask;
					break;
				case (int)(762):
					aek |= mask;
					break;
				case (int)(763):
					ael |= mask;
					break;
				case (int)(764):
					aem |= mask;
					break;
				case (int)(765):
					aen |= mask;
					break;
				case (int)(766):
					aeo |= mask;
					break;
				case (int)(767):
					aep |= mask;
					break;
				// Case 768 holds element values 49152 to 49215. Each word covers 64 consecutive
				// codes whatever the field is called.
				case (int)(768):
					aeq |= mask;
					break;
				case (int)(769):
					aer |= mask;
					break;
				case (int)(770):
					aes |= mask;
					break;
				case (int)(771):
					aet |= mask;
					break;
				case (int)(772):
					aeu |= mask;
					break;
				case (int)(773):
					aev |= mask;
					break;
				case (int)(774):
					aew |= mask;
					break;
				case (int)(775):
					aex |= mask;
					break;
				case (int)(776):
					aey |= mask;
					break;
				case (int)(777):
					aez |= mask;
					break;
				case (int)(778):
					afa |= mask;
					break;
				case (int)(779):
					afb |= mask;
					break;
				case (int)(780):
					afc |= mask;
					break;
				case (int)(781):
					afd |= mask;
					break;
				case (int)(782):
					afe |= mask;
					break;
				case (int)(783):
					aff |= mask;
					break;
				case (int)(784):
					afg |= mask;
					break;
				case (int)(785):
					afh |= mask;
					break;
				case (int)(786):
					afi |= mask;
					break;
				case (int)(787):
					afj |= mask;
					break;
				case (int)(788):
					afk |= mask;
					break;
				case (int)(789):
					afl |= mask;
					break;
				case (int)(790):
					afm |= mask;
					break;
				case (int)(791):
					afn |= mask;
					break;
				case (int)(792):
					afo |= mask;
					break;
				case (int)(793):
					afp |= mask;
					break;
				case (int)(794):
					afq |= mask;
					break;
				case (int)(795):
					afr |= mask;
					break;
				case (int)(796):
					afs |= mask;
					break;
				case (int)(797):
					aft |= mask;
					break;
				case (int)(798):
					afu |= mask;
					break;
				case (int)(799):
					afv |= mask;
					break;
				case (int)(800):
					afw |= mask;
					break;
				case (int)(801):
					afx |= mask;
					break;
				case (int)(802):
					afy |= mask;
					break;
				case (int)(803):
					afz |= mask;
					break;
				case (int)(804):
					aga |= mask;
					break;
				case (int)(805):
					agb |= mask;
					break;
				case (int)(806):
					agc |= mask;
					break;
				case (int)(807):
					agd |= mask;
					break;
				case (int)(808):
					age |= mask;
					break;
				case (int)(809):
					agf |= mask;
					break;
				case (int)(810):
					agg |= mask;
					break;
				case (int)(811):
					agh |= mask;
					break;
				case (int)(812):
					agi |= mask;
					break;
				case (int)(813):
					agj |= mask;
					break;
				case (int)(814):
					agk |= mask;
					break;
				case (int)(815):
					agl |= mask;
					break;
				case (int)(816):
					agm |= mask;
					break;
				case (int)(817):
					agn |= mask;
					break;
				case (int)(818):
					ago |= mask;
					break;
				case (int)(819):
					agp |= mask;
					break;
				case (int)(820):
					agq |= mask;
					break;
				case (int)(821):
					agr |= mask;
					break;
				case (int)(822):
					ags |= mask;
					break;
				case (int)(823):
					agt |= mask;
					break;
				case (int)(824):
					agu |= mask;
					break;
				case (int)(825):
					agv |= mask;
					break;
				case (int)(826):
					agw |= mask;
					break;
				case (int)(827):
					agx |= mask;
					break;
				case (int)(828):
					agy |= mask;
					break;
				case (int)(829):
					agz |= mask;
					break;
				case (int)(830):
					aha |= mask;
					break;
				case (int)(831):
					ahb |= mask;
					break;
				case (int)(832):
					ahc |= mask;
					break;
				case (int)(833):
					ahd |= mask;
					break;
				case (int)(834):
					ahe |= mask;
					break;
				case (int)(835):
					ahf |= mask;
					break;
				case (int)(836):
					ahg |= mask;
					break;
				case (int)(837):
					ahh |= mask;
					break;
				case (int)(838):
					ahi |= mask;
					break;
				case (int)(839):
					ahj |= mask;
					break;
				case (int)(840):
					ahk |= mask;
					break;
				case (int)(841):
					ahl |= mask;
					break;
				case (int)(842):
					ahm |= mask;
					break;
				case (int)(843):
					ahn |= mask;
					break;
				case (int)(844):
					aho |= mask;
					break;
				case (int)(845):
					ahp |= mask;
					break;
				case (int)(846):
					ahq |= mask;
					break;
				case (int)(847):
					ahr |= mask;
					break;
				case (int)(848):
					ahs |= mask;
					break;
				case (int)(849):
					aht |= mask;
					break;
				case (int)(850):
					ahu |= mask;
					break;
				case (int)(851):
					ahv |= mask;
					break;
				case (int)(852):
					ahw |= mask;
					break;
				case (int)(853):
					ahx |= mask;
					break;
				case (int)(854):
					ahy |= mask;
					break;
				case (int)(855):
					ahz |= mask;
					break;
				case (int)(856):
					aia |= mask;
					break;
				case (int)(857):
					aib |= mask;
					break;
				case (int)(858):
					aic |= mask;
					break;
				case (int)(859):
					aid |= mask;
					break;
				case (int)(860):
					aie |= mask;
					break;
				case (int)(861):
					aif |= mask;
					break;
				case (int)(862):
					aig |= mask;
					break;
				case (int)(863):
					aih |= mask;
					break;
				case (int)(864):
					aii |= mask;
					break;
				case (int)(865):
					aij |= mask;
					break;
				case (int)(866):
					aik |= mask;
					break;
				case (int)(867):
					ail |= mask;
					break;
				case (int)(868):
					aim |= mask;
					break;
				case (int)(869):
					ain |= mask;
					break;
				case (int)(870):
					aio |= mask;
					break;
				case (int)(871):
					aip |= mask;
					break;
				case (int)(872):
					aiq |= mask;
					break;
				case (int)(873):
					air |= mask;
					break;
				case (int)(874):
					ais |= mask;
					break;
				case (int)(875):
					ait |= mask;
					break;
				case (int)(876):
					aiu |= mask;
					break;
				case (int)(877):
					aiv |= mask;
					break;
				case (int)(878):
					aiw |= mask;
					break;
				case (int)(879):
					aix |= mask;
					break;
				case (int)(880):
					aiy |= mask;
					break;
				case (int)(881):
					aiz |= mask;
					break;
				case (int)(882):
					aja |= mask;
					break;
				case (int)(883):
					ajb |= mask;
					break;
				case (int)(884):
					ajc |= mask;
					break;
				case (int)(885):
					ajd |= mask;
					break;
				case (int)(886):
					aje |= mask;
					break;
				case (int)(887):
					ajf |= mask;
					break;
				case (int)(888):
					ajg |= mask;
					break;
				case (int)(889):
					ajh |= mask;
					break;
				case (int)(890):
					aji |= mask;
					break;
				case (int)(891):
					ajj |= mask;
					break;
				case (int)(892):
					ajk |= mask;
					break;
				case (int)(893):
					ajl |= mask;
					break;
				case (int)(894):
					ajm |= mask;
					break;
				case (int)(895):
					ajn |= mask;
					break;
				case (int)(896):
					ajo |= mask;
					break;
				case (int)(897):
					ajp |= mask;
					break;
				case (int)(898):
					ajq |= mask;
					break;
				case (int)(899):
					ajr |= mask;
					break;
				case (int)(900):
					ajs |= mask;
					break;
				case (int)(901):
					ajt |= mask;
					break;
				case (int)(902):
					aju |= mask;
					break;
				case (int)(903):
					ajv |= mask;
					break;
				case (int)(904):
					ajw |= mask;
					break;
				case (int)(905):
					ajx |= mask;
					break;
				case (int)(906):
					ajy |= mask;
					break;
				case (int)(907):
					ajz |= mask;
					break;
				case (int)(908):
					aka |= mask;
					break;
				case (int)(909):
					akb |= mask;
					break;
				case (int)(910):
					akc |= mask;
					break;
				case (int)(911):
					akd |= mask;
					break;
				case (int)(912):
					ake |= mask;
					break;
				case (int)(913):
					akf |= mask;
					break;
				case (int)(914):
					akg |= mask;
					break;
				case (int)(915):
					akh |= mask;
					break;
				case (int)(916):
					aki |= mask;
					break;
				case (int)(917):
					akj |= mask;
					break;
				case (int)(918):
					akk |= mask;
					break;
				case (int)(919):
					akl |= mask;
					break;
				case (int)(920):
					akm |= mask;
					break;
				case (int)(921):
					akn |= mask;
					break;
				case (int)(922):
					ako |= mask;
					break;
				case (int)(923):
					akp |= mask;
					break;
				case (int)(924):
					akq |= mask;
					break;
				case (int)(925):
					akr |= mask;
					break;
				case (int)(926):
					aks |= mask;
					break;
				case (int)(927):
					akt |= mask;
					break;
				case (int)(928):
					aku |= mask;
					break;
				case (int)(929):
					akv |= mask;
					break;
				case (int)(930):
					akw |= mask;
					break;
				case (int)(931):
					akx |= mask;
					break;
				case (int)(932):
					aky |= mask;
					break;
				case (int)(933):
					akz |= mask;
					break;
				case (int)(934):
					ala |= mask;
					break;
				case (int)(935):
					alb |= mask;
					break;
				case (int)(936):
					alc |= mask;
					break;
				case (int)(937):
					ald |= mask;
					break;
				case (int)(938):
					ale |= mask;
					break;
				case (int)(939):
					alf |= mask;
					break;
				case (int)(940):
					alg |= mask;
					break;
				case (int)(941):
					alh |= mask;
					break;
				case (int)(942):
					ali |= mask;
					break;
				case (int)(943):
					alj |= mask;
					break;
				case (int)(944):
					alk |= mask;
					break;
				case (int)(945):
					all |= mask;
					break;
				case (int)(946):
					alm |= mask;
					break;
				case (int)(947):
					aln |= mask;
					break;
				case (int)(948):
					alo |= mask;
					break;
				case (int)(949):
					alp |= mask;
					break;
				case (int)(950):
					alq |= mask;
					break;
				case (int)(951):
					alr |= mask;
					break;
				case (int)(952):
					als |= mask;
					break;
				case (int)(953):
					alt |= mask;
					break;
				case (int)(954):
					alu |= mask;
					break;
				case (int)(955):
					alv |= mask;
					break;
				case (int)(956):
					alw |= mask;
					break;
				case (int)(957):
					alx |= mask;
					break;
				case (int)(958):
					aly |= mask;
					break;
				case (int)(959):
					alz |= mask;
					break;
				case (int)(960):
					ama |= mask;
					break;
				case (int)(961):
					amb |= mask;
					break;
				case (int)(962):
					amc |= mask;
					break;
				case (int)(963):
					amd |= mask;
					break;
				case (int)(964):
					ame |= mask;
					break;
				case (int)(965):
					amf |= mask;
					break;
				case (int)(966):
					amg |= mask;
					break;
				case (int)(967):
					amh |= mask;
					break;
				case (int)(968):
					ami |= mask;
					break;
				case (int)(969):
					amj |= mask;
					break;
				case (int)(970):
					amk |= mask;
					break;
				case (int)(971):
					aml |= mask;
					break;
				case (int)(972):
					amm |= mask;
					break;
				case (int)(973):
					amn |= mask;
					break;
				case (int)(974):
					amo |= mask;
					break;
				case (int)(975):
					amp |= mask;
					break;
				case (int)(976):
					amq |= mask;
					break;
				case (int)(977):
					amr |= mask;
					break;
				case (int)(978):
					ams |= mask;
					break;
				case (int)(979):
					amt |= mask;
					break;
				case (int)(980):
					amu |= mask;
					break;
				case (int)(981):
					amv |= mask;
					break;
				case (int)(982):
					amw |= mask;
					break;
				case (int)(983):
					amx |= mask;
					break;
				case (int)(984):
					amy |= mask;
					break;
				case (int)(985):
					amz |= mask;
					break;
				case (int)(986):
					ana |= mask;
					break;
				case (int)(987):
					anb |= mask;
					break;
				case (int)(988):
					anc |= mask;
					break;
				case (int)(989):
					ane |= mask;
					break;
				case (int)(990):
					anf |= mask;
					break;
				case (int)(991):
					ang |= mask;
					break;
				case (int)(992):
					anh |= mask;
					break;
				case (int)(993):
					ani |= mask;
					break;
				case (int)(994):
					anj |= mask;
					break;
				case (int)(995):
					ank |= mask;
					break;
				case (int)(996):
					anl |= mask;
					break;
				case (int)(997):
					anm |= mask;
					break;
				case (int)(998):
					ann |= mask;
					break;
				case (int)(999):
					ano |= mask;
					break;
				case (int)(1000):
					anp |= mask;
					break;
				case (int)(1001):
					anq |= mask;
					break;
				case (int)(1002):
					anr |= mask;
					break;
				case (int)(1003):
					ans |= mask;
					break;
				case (int)(1004):
					ant |= mask;
					break;
				case (int)(1005):
					anu |= mask;
					break;
				case (int)(1006):
					anv |= mask;
					break;
				case (int)(1007):
					anw |= mask;
					break;
				case (int)(1008):
					anx |= mask;
					break;
				case (int)(1009):
					any |= mask;
					break;
				case (int)(1010):
					anz |= mask;
					break;
				case (int)(1011):
					aoa |= mask;
					break;
				case (int)(1012):
					aob |= mask;
					break;
				case (int)(1013):
					aoc |= mask;
					break;
				case (int)(1014):
					aod |= mask;
					break;
				case (int)(1015):
					aoe |= mask;
					break;
				case (int)(1016):
					aof |= mask;
					break;
				case (int)(1017):
					aog |= mask;
					break;
				case (int)(1018):
					aoh |= mask;
					break;
				case (int)(1019):
					aoi |= mask;
					break;
				case (int)(1020):
					aoj |= mask;
					break;
				case (int)(1021):
					aok |= mask;
					break;
				case (int)(1022):
					aol |= mask;
					break;
				// The last word covers element values 65472 to 65535. Case 1023 is the highest
				// quotient a value within the char range can produce, so no valid element goes
				// past this case.
				case (int)(1023):
					aom |= mask;
					break;
				// Reached for any quotient above 1023, meaning an element of 65536 or more, or any
				// negative element after the unsigned reinterpretation. No storage word has been
				// modified at this point, so the set keeps its previous contents when the
				// exception propagates.
				default:
					throw (new System.ArgumentOutOfRangeException());
			}
		}
    }
}
