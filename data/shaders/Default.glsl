### shader vertex
#version 120

varying vec3 normal;
varying vec2 uv;

void main()
{
    // Object-space normal: lightDir is given in object space too, since the modelview
    // matrix also holds the camera.
    normal = gl_Normal;
    uv = gl_MultiTexCoord0.xy;
    gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}

### shader fragment
#version 120

uniform vec3 lightDir;
uniform sampler2D tex;

varying vec3 normal;
varying vec2 uv;

void main()
{
    vec3 n = normalize(normal);
    vec3 light = normalize(lightDir);
    vec4 c = texture2D(tex, uv);
    float shade = 0.3 + 0.7 * max(dot(n, light), 0.0);
    gl_FragColor = vec4(c.rgb * shade, c.a);
}
