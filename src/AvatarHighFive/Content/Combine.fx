// Joins the two eyes of the anaglyph: red from the red eye set in sampler slot 1, green and blue
// from the sprite's own texture, the blue eye.
sampler BlueEye : register(s0);
sampler RedEye : register(s1);

float4 CombinePixelShader(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 red = tex2D(RedEye, texCoord);
    float4 blue = tex2D(BlueEye, texCoord);
    return float4(red.r, blue.g, blue.b, 1);
}

technique Combine
{
    pass Anaglyph
    {
        PixelShader = compile ps_2_0 CombinePixelShader();
    }
}
