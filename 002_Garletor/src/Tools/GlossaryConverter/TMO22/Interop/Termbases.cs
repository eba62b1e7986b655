namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
}
