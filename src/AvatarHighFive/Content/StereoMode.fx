// One eye of the anaglyph: the view is shifted sideways by Translate and the colour keeps only
// that eye's channels through mask.
float4x4 View;
float4x4 Projection;
float4x4 Translate;
float4 mask;

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
};

VertexShaderOutput EyeVertexShader(float4 position : POSITION0, float4 color : COLOR0)
{
    VertexShaderOutput output;
    output.Position = mul(mul(mul(position, View), Translate), Projection);
    output.Color = color;
    return output;
}

float4 EyePixelShader(float4 color : COLOR0) : COLOR0
{
    return color * mask;
}

technique Stereo
{
    pass Eye
    {
        VertexShader = compile vs_2_0 EyeVertexShader();
        PixelShader = compile ps_2_0 EyePixelShader();
    }
}
