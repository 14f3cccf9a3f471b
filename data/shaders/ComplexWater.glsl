### shader vertex
#version 120

varying vec4 clip;
varying vec2 uv;

void main()
{
    clip = gl_ModelViewProjectionMatrix * gl_Vertex;
    uv = gl_MultiTexCoord0.xy;
    gl_Position = clip;
}

### shader fragment
#version 120

uniform float time;
uniform sampler2D reflection;
uniform sampler2D refraction;

varying vec4 clip;
varying vec2 uv;

void main()
{
    vec2 screen = clip.xy / clip.w * 0.5 + 0.5;
    vec2 wave = vec2(sin(time + uv.x * 6.2832), cos(time + uv.y * 6.2832)) * 0.005;
    vec2 coord = screen + wave;
    vec3 refl = texture2D(reflection, vec2(coord.x, 1.0 - coord.y)).rgb;
    vec3 refr = texture2D(refraction, coord).rgb;
    vec3 c = mix(refl, refr, 0.5);
    c = mix(c, vec3(0.0, 0.3, 0.5), 0.1);
    gl_FragColor = vec4(c, 0.8);
}
