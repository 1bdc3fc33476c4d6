#!/usr/bin/env bash
# 构建并运行全部测试：stubs/server.py 替身服务器在测试期间运行，测试结束后停止
set -e
cd "$(dirname "$0")/.."
dotnet build tests/ImportAlvorio.Tests -v q -nologo
# 测试线程和后台线程同时处理 X 事件，关掉输入法（XIM）以免 Mono 在 XFilterEvent 里崩溃
export MONO_WINFORMS_XIM_STYLE=disabled
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
/usr/bin/python3 stubs/server.py "$(mktemp -d)" \
    xvfb-run -a mono "$runner" tests/ImportAlvorio.Tests/bin/Debug/net48/ImportAlvorio.Tests.dll -noshadow -appdomains required
