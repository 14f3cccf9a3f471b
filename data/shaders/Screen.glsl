### shader vertex
#version 120

void main()
{
    gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
}

### shader fragment
#version 120

uniform bool flagUnderwater;

void main()
{
    if (flagUnderwater)
        gl_FragColor = vec4(0.0, 0.3, 0.4, 0.4);
    else
        gl_FragColor = vec4(0.0, 0.0, 0.0, 0.0);
}
