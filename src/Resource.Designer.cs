namespace ElbeDex.CallerId
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Android.Resource.Designer", "2.1.0.0")]
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
