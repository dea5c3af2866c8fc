// TexTri: the effect that Mesh draws with. The constant buffer is laid out as Mesh's ConstantBuffer.

cbuffer ConstantBuffer : register(b0)
{
    row_major float4x4 modelViewProjection;
    float4 billUp;
    float4 billRight;
    float4 timeAmpRtwRth;
};

Texture2D tex;

SamplerState linearSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Wrap;
    AddressV = Wrap;
};

struct VS_IN
{
    float4 pos : POSITION;
    float2 uv : TEXCOORD;
};

struct PS_IN
{
    float4 pos : SV_POSITION;
    float2 uv : TEXCOORD;
};

PS_IN VS(VS_IN input)
{
    PS_IN output;
    output.pos = mul(input.pos, modelViewProjection);
    output.uv = input.uv;
    return output;
}

// All four corners of a particle hold its centre; the UV tells which corner goes where.
PS_IN VS_Particles(VS_IN input)
{
    PS_IN output;
    float4 pos = input.pos + (input.uv.x * 2 - 1) * billRight + (1 - input.uv.y * 2) * billUp;
    output.pos = mul(float4(pos.xyz, 1), modelViewProjection);
    output.uv = input.uv;
    return output;
}

float4 PS(PS_IN input) : SV_Target
{
    return tex.Sample(linearSampler, input.uv);
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 Particles
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS_Particles()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

technique11 Scroller
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}

// Draws the full-screen quad with the offscreen pass sampled from tex.
technique11 Glow
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, VS()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_5_0, PS()));
    }
}
