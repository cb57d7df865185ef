namespace SBHashFunction {

public partial class TElHashFunction {
}

}
